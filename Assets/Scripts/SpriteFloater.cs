using UnityEngine;

/// <summary>While enabled the object bobs and tilts around the local pose it had when enabled</summary>
public class SpriteFloater : MonoBehaviour
{
	/// <summary>Offset radius, local units</summary>
	public float Radius = 0.1f;
	/// <summary>Tilt radius, degrees</summary>
	public float QuatRadius = 5;

	private Transform _tr;
	private Vector3 _pos;
	private Quaternion _rot;
	private float _time;

	void Awake()
	{
		_tr = transform;
	}

	void OnEnable()
	{
		// The pose is captured on enable and restored on disable. Moves made by others while
		// enabled are overwritten.
		_pos = _tr.localPosition;
		_rot = _tr.localRotation;
		_time = 0;
	}

	void OnDisable()
	{
		_tr.localPosition = _pos;
		_tr.localRotation = _rot;
	}

	void Update()
	{
		_time += Time.deltaTime;

		// Different frequencies per axis keep the path from repeating visibly. Each axis stays
		// within ±Radius.
		_tr.localPosition = _pos + new Vector3(Mathf.Sin(_time * 2.1f), Mathf.Sin(_time * 2.9f), 0) * Radius;
		// Rotation is reset each frame before tilting, so the tilt never accumulates.
		_tr.localRotation = _rot;
		_tr.Rotate(new Vector3(0, 0, Mathf.Sin(_time * 1.7f) * QuatRadius));
	}
}
