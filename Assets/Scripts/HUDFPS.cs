/*
 * Shows the average frame rate and a memory figure in a TextMesh, refreshed every UpdateInterval
 * seconds. The text is red below 10 FPS, yellow below 30 and green otherwise. Memory comes from
 * the optional static GetMemoryUsageFunc; without it the last value is shown, which starts at 0.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(TextMesh))]
public class HUDFPS : MonoBehaviour
{
	public delegate int GetMemoryUsage();
	public static GetMemoryUsage GetMemoryUsageFunc;

	public float UpdateInterval = 0.5f;

	private int _memoryUsage;

	private float _accum;
	// FPS accumulated over the interval
	private int _frames;
	// Frames drawn over the interval
	private float _timeleft;
	// Left time for current interval

	private TextMesh _textMesh;

	// Use this for initialization
	void Start()
	{
		_textMesh = GetComponent<TextMesh>();

		if (_textMesh == null)
		{
			UnityEngine.Debug.LogError("HUDFPS needs a TextMesh component!");
			enabled = false;
			return;
		}

		_timeleft = UpdateInterval;
	}
	

	void Update()
	{
		_timeleft -= Time.deltaTime;
		// Each frame adds its instantaneous rate scaled by timeScale. For example, three 0.02 s
		// frames at scale 1 add 150, giving 50 FPS.
		_accum += Time.timeScale / Time.deltaTime;
		++_frames;

		if (_timeleft <= 0.0)
		{
			float fps = _accum / _frames;
			
			if (GetMemoryUsageFunc != null)
				_memoryUsage = GetMemoryUsageFunc();

			_textMesh.text = string.Format ("{0:F0} FPS\n{1} MB", fps, _memoryUsage);

			if (fps < 10)
				_textMesh.renderer.material.color = Color.red;
			else if (fps < 30)
				_textMesh.renderer.material.color = Color.yellow;
			else
				_textMesh.renderer.material.color = Color.green;

			_timeleft = UpdateInterval;
			_accum = 0.0F;
			_frames = 0;
		}
	}
}
