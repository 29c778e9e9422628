/*
 * Digit label for a score: the setter clamps negatives to 0 before passing the value to Value.
 */
using UnityEngine;

class ScoreController: LabelDigital {
	
	private int _score;
	
	public int	Score {
		get {
			return _score;
		}
		set {
			_score = value;
			if (_score < 0) _score = 0;
			Value = _score;
			
		}
	}
	
	// 		Start
	void Start(){
	}
	
	void OnDestroy () {
		DestroyDigits();
	}

}
