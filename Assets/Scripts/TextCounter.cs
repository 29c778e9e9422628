using System.Globalization;
using UnityEngine;

/// <summary>Number on a TextMesh that counts to the value it is given</summary>
public class TextCounter : MonoBehaviour
{
	const float CountTime = 0.5f;

	private TextMesh _tm;
	private int _from;
	private int _target;
	private int _shown;
	private float _time;

	/// <summary>Counts the shown number to the value</summary>
	public int Value
	{
		get { return _target; }
		set
		{
			// The count starts from the number now on screen, so a new value set mid-count carries
			// on without a jump.
			_from = _shown;
			_target = value;
			_time = 0;
			Show(_shown);
		}
	}

	/// <summary>Shows the value at once</summary>
	public void Reset(int value)
	{
		_from = _target = value;
		Show(value);
	}

	void Update()
	{
		if (_shown == _target)
			return;

		_time += Time.deltaTime;
		// Lerp clamps the fraction, so the count lands on _target after 0.5 s and then stops. For
		// example, counting 0 to 100 shows 50 at 0.25 s.
		Show(Mathf.RoundToInt(Mathf.Lerp(_from, _target, _time / CountTime)));
	}

	void Show(int value)
	{
		_shown = value;
		if (_tm == null)
		{
			_tm = GetComponent<TextMesh>();
			if (_tm == null)
				_tm = gameObject.AddComponent<TextMesh>();
		}
		_tm.text = value.ToString(CultureInfo.InvariantCulture);
	}
}
