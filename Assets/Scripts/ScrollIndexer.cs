/*
 * A row of index-marker sprites: setting Indexes rebuilds one sprite per index, spaced by Density
 * and centred on this object. Index gives the selected sprite _matA and the rest _matN. Both are
 * copies of Mat, destroyed in OnDestroy, with the active copy's texture offset by half.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScrollIndexer : MonoBehaviour
{
	private readonly List<Sprite> _sprites = new List<Sprite>();
	private Material _matA;
	private Material _matN;

	private Transform _tr;

	public Material Mat;
	public Vector2 Density = new Vector2(1, 0);
	public Vector2 Size = Vector2.one;

	private int _indexes;
	public int Indexes
	{
		get { return _indexes; }
		set
		{
			// Setting the same count again does not rebuild.
			if(_indexes == value)
				return;

			_indexes = value;
			
			RebuldSprites();
		}
	}

	private int _index = -1;
	public int Index
	{
		get { return _index; }
		set
		{
			if(_index == value)
				return;
   
			// SetActiveScrollIndex ignores -1 and out-of-range values, so Index may be set before
			// its sprites exist.
			SetActiveScrollIndex(false);

			_index = value;
			
			SetActiveScrollIndex(true);
		}
	}

	void Awake()
	{
		// Mat must be assigned before Awake.
		_matA = (Material)Instantiate(Mat);
		_matN = (Material)Instantiate(Mat);

		_matA.mainTextureOffset = new Vector2(0.5f, 0);

		_tr = transform;
	}

	void Start()
	{
	}

	void OnDestroy()
	{
		Destroy(_matA);
		Destroy(_matN);
	}

	void Update()
	{
	}

	void RebuldSprites()
	{
		foreach (var sprite in _sprites)
			Destroy(sprite.gameObject);

		_sprites.Clear();

		for (int i = 0; i < _indexes; i++)
		{
			GameObject obj = new GameObject("index_" + i);
			Sprite spr = obj.AddComponent<Sprite>();
			_sprites.Add(spr);

			spr.Trn.parent = _tr;
			// Markers are centred on the origin. For example, 3 indexes with Density (1,0) sit at
			// x -1, 0 and 1.
			spr.Trn.localPosition = Density*i - Density*0.5f*(_indexes - 1);

			spr.Size = Size;
			// Reading Index here keeps the selection highlighted across rebuilds.
			spr.Rndr.sharedMaterial = Index == i ? _matA : _matN;
		}
	}

	void SetActiveScrollIndex(bool isActive)
	{
		if (_index > -1 && _index < _sprites.Count)
			_sprites[_index].Rndr.sharedMaterial = isActive ? _matA : _matN;
	}
}
