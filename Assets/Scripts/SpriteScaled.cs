/*
 * Adds a one-shot growth of Size to Sprite. Setting SizeMax arms it, and the next Update captures
 * the current Size as the start and lerps it to SizeMax over Timer seconds. It snaps at once when
 * Timer is not positive.
 */
using UnityEngine;

/// <summary>Sprite that grows its Size to SizeMax over Timer seconds</summary>
public class SpriteScaled : Sprite
{
	private Vector2 _sizeFrom;
	private Vector2 _sizeMax;
	private float _timer;
	private float _time;
	private bool _scaling;
	private bool _started;

	public Vector2 SizeMax
	{
		set
		{
			_sizeMax = value;
			_scaling = true;
			_started = false;
		}
	}

	public float Timer
	{
		set
		{
			_timer = value;
			// Changing Timer restarts the growth from the current Size instead of continuing the
			// old timing.
			_started = false;
		}
	}

	protected override void Update()
	{
		base.Update();

		if (!_scaling)
			return;

		if (!_started)
		{
			_sizeFrom = Size;
			_time = 0;
			_started = true;
		}

		_time += Time.deltaTime;
		float t = _timer > 0 ? Mathf.Clamp01(_time / _timer) : 1;
		Size = Vector2.Lerp(_sizeFrom, _sizeMax, t);

		if (t >= 1)
			_scaling = false;
	}
}
