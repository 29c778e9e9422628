using UnityEngine;

/// <summary>Moves localPosition to EndPos over TimeEnd seconds, from where it was at Reset or at the first Update</summary>
public class SpriteMover : MonoBehaviour
{
	public Vector3 EndPos;
	public float TimeEnd = 1;

	private Transform _tr;
	private Vector3 _startPos;
	private float _time;
	private bool _moving;
	private bool _done;

	void Awake()
	{
		_tr = transform;
	}

	/// <summary>
	/// Restarts from the current position. After arrival, only Reset starts another move.
	/// </summary>
	public void Reset()
	{
		_startPos = _tr.localPosition;
		_time = 0;
		_moving = true;
		_done = false;
	}

	void Update()
	{
		if (_done)
			return;
		if (!_moving)
			Reset();

		_time += Time.deltaTime;
		// A TimeEnd of 0 or less jumps to EndPos in one frame.
		float t = TimeEnd > 0 ? Mathf.Clamp01(_time / TimeEnd) : 1;
		_tr.localPosition = Vector3.Lerp(_startPos, EndPos, t);

		if (t >= 1)
		{
			_moving = false;
			_done = true;
		}
	}
}
