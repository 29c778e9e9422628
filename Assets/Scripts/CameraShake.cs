/*
 * Shakes this object's transform around a saved pose, with a strength that falls linearly by Decay
 * per second and restores the pose when it reaches zero.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	public float Intensity = 0.3f;
	public float Decay = 0.2f;

	private Vector3     _originPos;
	private Quaternion  _originRot;

	private float _intensityCurrent;

	private Transform _tr;
	private void Awake()
	{
		_tr = transform;
	}

	// Update is called once per frame
	void Update()
	{
		if (_intensityCurrent <= 0)
		{
			return;
		}

		_tr.position = _originPos + Random.insideUnitSphere * _intensityCurrent;
		_tr.rotation = new Quaternion(
			_originRot.x + Random.Range(-_intensityCurrent, _intensityCurrent) * 0.2f,
			_originRot.y + Random.Range(-_intensityCurrent, _intensityCurrent) * 0.2f,
			_originRot.z + Random.Range(-_intensityCurrent, _intensityCurrent) * 0.2f,
			_originRot.w + Random.Range(-_intensityCurrent, _intensityCurrent) * 0.2f);
		_intensityCurrent -= Decay * Time.deltaTime;
		if (_intensityCurrent <= 0)
		{
			_intensityCurrent = 0;
			_tr.position = _originPos;
			_tr.rotation = _originRot;
		}
	}

	public void Shake(float intensity = 0)
	{
		// The pose is captured only when no shake is running, so a repeated call keeps the
		// undisturbed position instead of a jittered one.
		if (_intensityCurrent == 0)
		{
			_originPos = _tr.position;
			_originRot = _tr.rotation;
		}
		// Zero means use Intensity; with the defaults 0.3 and Decay 0.2 a shake lasts 1.5 seconds.
		_intensityCurrent = intensity == 0 ? Intensity : intensity;
	}
}
