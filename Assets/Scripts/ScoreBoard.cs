/*
 * Floating score text drifts along its up direction at SpeedMove while its material fades at
 * SpeedColor per second. The object destroys itself once either _Blend or the colour alpha reaches
 * zero. For example, alpha 1 at 0.9 per second lasts about 1.1 s.
 */
using System;
using UnityEngine;

public class ScoreBoard : MonoBehaviour
{
	public float SpeedColor = 0.9f;
	public float SpeedMove = 0.4f;

	[SerializeField]
	private string _value;

	private bool _setShouldDelete = false;

	public String Value {
		get { return _value; }
		set {
			_value = value;
			
			if(_tm != null)
				_tm.text = _value;
		}
	}

	private Vector3 _moveDir;
	private Material _mat;
	
	private Transform _tr;
	private TextMesh _tm;
    
	void Awake() {
		_tr = transform;
		_tm = GetComponent<TextMesh>();
		// Renderer.material returns an instance, so the fade affects only this text.
		_mat = GetComponent<Renderer>().material;

		_tm.text = _value;
	}
	
	void Start() {
		// The drift direction is fixed once from the rotation at Start.
		_moveDir = _tr.rotation*Vector3.up*SpeedMove;
	}
	
	void Update() {
		_tr.Translate(_moveDir*Time.deltaTime);
		
		if (_mat.HasProperty("_Blend")) {
			float blend = _mat.GetFloat("_Blend");
			blend -= Time.deltaTime*SpeedColor;
			if (blend <= 0) {
				blend = 0;
				_setShouldDelete = true;
			}
			
			_mat.SetFloat("_Blend", blend);
		}
		
		if (_mat.HasProperty("_Color"))
		{
			Color clr = _mat.color;
			clr.a -= Time.deltaTime*SpeedColor;
			if (clr.a <= 0)
			{
				clr.a = 0;
				_setShouldDelete = true;
			}

			_mat.color = clr;
		}

		if (_setShouldDelete)
			Destroy (gameObject);
	}
}
