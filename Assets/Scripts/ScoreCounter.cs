/*
 * Counts the shown value up from the last ValueMax to the new one over Timer seconds; setting
 * ValueMax restarts the count.
 */
using UnityEngine;

public class ScoreCounter: LabelDigital
{
	//	ValueMax
	private int _valueMax;
	private int _valueLast;
	private int _valueDiff;
	public int	ValueMax {
		get {
			return _valueMax;
		}
		set {
			_valueLast = _valueMax;
			_valueMax = value;
			if (_valueLast > _valueMax) _valueLast = _valueMax;
			_valueDiff = _valueMax - _valueLast;
			_time = 0;
		}
	}
	//	Timer
	public float	Timer			= 0.2f;
	private float	_time;
	
	//	Start
	void Start(){
		_valueLast = _value;
	}
	
	//	Update
	void Update(){
		if (_time < Timer) {
			_time += Time.deltaTime;
			if (_time > Timer) _time = Timer;
			// From 100 to 200 with Timer 0.2, it shows 150 after 0.1 seconds.
			Value = _valueLast + (int)(_valueDiff * (_time / Timer));
		}
	}
	
	//	FixedUpdate
	void FixedUpdate(){
	}
	
	void OnEnable() {
		ValueMax = 0;
	}
	
	//	OnDisable
	void OnDisable() {
	}
	
}
