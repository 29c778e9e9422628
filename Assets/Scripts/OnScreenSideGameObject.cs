/*
 * An on-screen GUI marker is placed at the right edge of the orthographic view and tracks one or
 * more Cups. Create reuses a registered singleton instance with a matching name, or instantiates
 * the resource "gui/onscreenside" plus that name, registers it, parents it and links the cup.
 * DetachObject unlinks a cup and destroys the marker once no cups remain. OnDestroy removes it
 * from the static list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnScreenSideGameObject : MonoBehaviour
{
	public static List<OnScreenSideGameObject> OnScreenSideGameObjects = new List<OnScreenSideGameObject>();
	public bool IsSingletone;

	public byte N;
	public Transform Tr;
	public Button Bt;

	public float Radius = 0.5f;

	public List<Cup> TargetObjects = new List<Cup>();

    void Awake()
	{
		Tr = transform;
		Bt = GetComponent<Button>();
	}

	void Start()
	{
		// The half-width is orthographicSize times aspect. For example, size 5 with aspect 1.5
		// gives 7.5, minus the 0.5 Radius, so x is 7.0.
		Vector2 size = new Vector2(Camera.main.orthographicSize * Camera.main.aspect, Camera.main.orthographicSize);

		Vector3 pos = Vector3.zero;
		pos.x = size.x - Radius;

		Tr.localPosition = pos;

		SpriteMover move = GetComponent<SpriteMover>();
		if (move != null)
			move.Reset();
	}

	void Update()
	{

	}

	void OnDestroy()
	{
		OnScreenSideGameObjects.Remove(this);
	}

	public static OnScreenSideGameObject Find(string name)
	{
		return null;
	}

	public static OnScreenSideGameObject Create(Cup cup, string objname, Transform root)
	{
		foreach (var onScreenSide in OnScreenSideGameObjects)
		{
			// Only singleton markers are shared; otherwise every cup gets its own new marker.
			if (onScreenSide.name == objname && onScreenSide.IsSingletone)
			{
				onScreenSide.TargetObjects.Add(cup);
				cup.OnScreenSideGameGui = onScreenSide;
				return onScreenSide;
			}
		}

		GameObject resObj = ResourceManager.LoadResource<GameObject>("gui/onscreenside" + objname);
		GameObject go = (GameObject)Instantiate(resObj);
		go.name = objname;

		var script = go.GetComponent<OnScreenSideGameObject>();

		if (script != null)
		{
			OnScreenSideGameObjects.Add(script);
			script.TargetObjects.Add(cup);

			go.transform.parent = root;

			cup.OnScreenSideGameGui = script;
		}

		return script;
	}

	public void DetachObject(Cup cup)
	{
		if (TargetObjects.Contains(cup))
			TargetObjects.Remove(cup);

		// The count is checked even when the cup was not in the list.
		if (TargetObjects.Count == 0)
			Destroy(gameObject);
	}
}
