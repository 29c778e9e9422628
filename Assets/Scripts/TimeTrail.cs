/*
 * Keeps a trail object shown while Emit is true. Setting Emit false stores the material's alpha;
 * Update then fades that alpha linearly to zero over FadeTime seconds and destroys the object.
 * Setting Emit back to true before then restores the stored alpha and restarts the fade timer.
 */
using UnityEngine;

/// <summary>The finger's slash trail: when Emit goes off it fades out and destroys its object</summary>
public class TimeTrail : MonoBehaviour
{
	const float FadeTime = 0.3f;

	private Transform _tr;
	private Renderer _rndr;
	private Material _matOwn;
	private bool _emit = true;
	private float _fade;
	private float _alpha;

	public bool Emit
	{
		get { return _emit; }
		set
		{
			if (_emit == value)
				return;

			_emit = value;
			Color clr = material.color;
			if (_emit)
				clr.a = _alpha;
			else
				_alpha = clr.a;
			material.color = clr;
			_fade = 0;
		}
	}

	public Material material
	{
		get { return _matOwn ?? (_matOwn = _rndr.material); }
	}

	public Transform Tr
	{
		get { return _tr; }
	}

	void Awake()
	{
		_tr = transform;
		_rndr = GetComponent<Renderer>();
		if (_rndr == null)
			_rndr = gameObject.AddComponent<MeshRenderer>();
		if (_rndr.sharedMaterial == null)
		{
			_matOwn = new Material(Shader.Find("Particles/Additive"));
			_rndr.sharedMaterial = _matOwn;
		}
	}

	void Update()
	{
		if (_emit)
			return;

		_fade += Time.deltaTime;
		Color clr = material.color;
		// For example, with _alpha 0.8, after 0.15 s the alpha is 0.8 × (1 − 0.5) = 0.4.
		clr.a = _alpha * Mathf.Clamp01(1 - _fade / FadeTime);
		material.color = clr;

		if (_fade >= FadeTime)
			Destroy(gameObject);
	}

	void OnDestroy()
	{
		if (_matOwn != null)
			Destroy(_matOwn);
	}
}
