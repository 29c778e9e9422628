/*
 * Implements a fill bar whose Value in [0,1] is set by mouse drag, by optional step buttons or
 * from code. Awake finds child objects by name (Front, Fronti, Knob, btnDec, btnInc, and mark
 * followed by a number). Start records their original scale, position and bounds, then applies the
 * current value. The Value setter resizes Front to the filled fraction and Fronti to the rest,
 * tints both, moves the knob, shows or hides marks and raises OnChange. Update maps the pointer's
 * position inside an Extents-sized box to Value while the button is held.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

[RequireComponent(typeof(MeshRenderer))]
public class Slider : MonoBehaviour
{
	public delegate void SliderEventHandler(Slider sender);
	
	public event SliderEventHandler OnChange;
	
	public AudioClip	AudioClick;
	
	/// <summary>
	/// Half-size of the interactive box, centred on the transform. It also sets how far the knob
	/// travels.
	/// </summary>
	public Vector2		Extents = Vector2.one;
	public bool			Vertical = true;
	public Color		ClrStart = Color.white;
	public Color		ClrEnd = Color.white;
		
	public Vector2		Direction = new Vector2(0, 1);
	
	/// <summary>
	/// Becomes true when a press lands inside the box and stays true until release, so dragging
	/// continues outside the box.
	/// </summary>
	public bool			IsPointerOver;
	
	private Vector2		_tiling;
	
	private Bounds		_boundsCtrl;
	
	private Transform	_tr;
	private Transform	_knob;
	
	private Transform	_fx;
	
	// Red/Blue stats
	private Transform	_frontTr;
	private Vector2		_frontOldScale;
	private Vector3		_frontOldPos;
	private Bounds		_frontBounds;
	
	// Greyscale stats
	private Transform	_frontiTr;
	private Vector2		_frontiOldScale;
	private Vector3		_frontiOldPos;
	private Bounds		_frontiBounds;
	
	private Color		_clrDiff;
	
	/// <summary>
	/// Each entry pairs a mark transform found in Awake with its fraction. A fraction of -1 means
	/// unset.
	/// </summary>
	private KeyValuePair<Transform, float>[] _marks = new KeyValuePair<Transform, float>[] {
		new KeyValuePair<Transform, float>(),
		new KeyValuePair<Transform, float>(),
		new KeyValuePair<Transform, float>(),
	};
	
	private float _value;
	private Vector3 _posKnob;

	//
	// Properties
	//
	
	public float Value
	{
		get
		{
			return _value;
		}
		set
		{
			// Clamped, so for example 1.3 becomes 1.
			_value = Mathf.Clamp01(value);
			
			// This if applies only to the Vertical if/else that follows. Before Start sets the
			// extents, the layer and knob updates are skipped, but the marks and OnChange below
			// still run.
			if (_boundsCtrl.extents != Vector3.zero)
			
			if (Vertical)
			{
				if (_frontTr != null)
				{
					// Front shrinks toward its bottom edge. At 0.25 its height scale is 0.25 and
					// it moves down by 0.75 of its extents. The texture scale crops the image
					// instead of squashing it. Changes go to sharedMaterial, so every renderer
					// using that material is affected.
					_frontTr.localPosition = new Vector3(_frontOldPos.x, _frontOldPos.y - _frontBounds.extents.y * (1-_value), _frontOldPos.z);
					_frontTr.localScale = new Vector3(1 * _frontOldScale.x, _value * _frontOldScale.y, 1);
					_frontTr.renderer.sharedMaterial.mainTextureScale = new Vector2(_frontTr.renderer.sharedMaterial.mainTextureScale.x, _value);
					
					_frontTr.renderer.sharedMaterial.color = ClrStart + _clrDiff * _value;
				}
				
				if (_frontiTr != null)
				{
					// Fronti covers the remaining 1 - value from the top. Its texture offset of
					// value shows the upper part of the image.
					_frontiTr.localPosition = new Vector3(_frontiOldPos.x, _frontiOldPos.y + _frontiBounds.extents.y * _value, _frontiOldPos.z);
					_frontiTr.localScale = new Vector3(1 * _frontiOldScale.x, (1-_value) * _frontiOldScale.y, 1);
					_frontiTr.renderer.sharedMaterial.mainTextureScale = new Vector2(_frontiTr.renderer.sharedMaterial.mainTextureScale.x, 1 - _value);
					_frontiTr.renderer.sharedMaterial.mainTextureOffset = new Vector2(_frontiTr.renderer.sharedMaterial.mainTextureOffset.x, _value);
				
					_frontiTr.renderer.sharedMaterial.color = ClrStart + _clrDiff * _value;
				}
				
				if (_knob != null)
				{
					// Maps 0..1 to -extents..+extents, so 0.5 centres the knob.
					_posKnob.y = _boundsCtrl.extents.y * (_value*2-1);
					_knob.localPosition = _posKnob;
				}
			}
			
			else
			{
				if (_frontTr != null)
				{
					_frontTr.localPosition = new Vector3(_frontOldPos.x - _frontBounds.extents.x * (1-_value), _frontOldPos.y, _frontOldPos.z);
					_frontTr.localScale = new Vector3(_value * _frontOldScale.x, 1 * _frontOldScale.y, 1);
					_frontTr.renderer.sharedMaterial.mainTextureScale = new Vector2(_value, _frontTr.renderer.sharedMaterial.mainTextureScale.y);
										
					_frontTr.renderer.sharedMaterial.color = ClrStart + _clrDiff * _value;
				}
				
				if (_frontiTr != null)
				{
					_frontiTr.localPosition = new Vector3(_frontiOldPos.x + _frontiBounds.extents.x * _value, _frontiOldPos.y, _frontiOldPos.z);
					_frontiTr.localScale = new Vector3((1-_value) * _frontiOldScale.x, 1 * _frontiOldScale.y, 1);
					_frontiTr.renderer.sharedMaterial.mainTextureScale = new Vector2(1 - _value, _frontiTr.renderer.sharedMaterial.mainTextureScale.y);
					_frontiTr.renderer.sharedMaterial.mainTextureOffset = new Vector2(_value, _frontiTr.renderer.sharedMaterial.mainTextureOffset.y);
				
					_frontiTr.renderer.sharedMaterial.color = ClrStart + _clrDiff * _value;
				}
				
				if (_knob != null)
				{
					_posKnob.x = _boundsCtrl.extents.x * (_value*2-1);
					_knob.localPosition = _posKnob;
				}
			}
			
			if (_marks != null && _marks.Length > 0)
			{
				foreach (KeyValuePair<Transform, float> k in _marks)
				{
					// Marks above the value play "hide" and marks below play "show". Checking the
					// clip name avoids restarting the clip on every change. A mark equal to the
					// value is left as it is.
					if (k.Key != null && k.Value != -1)
					{
						Animation kAnim = k.Key.animation;
						if (k.Value > _value && kAnim.clip.name != "hide")
						{
							kAnim.clip = kAnim.GetClip("hide");
							kAnim.Play();
						}
						else if (k.Value < _value && kAnim.clip.name != "show")
						{
							kAnim.clip = kAnim.GetClip("show");
							kAnim.Play ();
						}
					}
				}
			}
			
			if (OnChange != null) OnChange(this);
		}
	}

	//
	// Marks
	//
	
	/// <summary>
	/// Set a system-defined mark (pimplish, ugh.)
	/// </summary>
	/// <param name="i"></param>
	/// <param name="val"></param>
	public void SetMark(int i, float val)
	{
		// Does nothing for an index past the array or a slot with no transform.
		if (i < _marks.Length && _marks[i].Key != null)
		{
			KeyValuePair<Transform, float> k = new KeyValuePair<Transform,float>(_marks[i].Key, val);
			_marks[i] = k;
			
			// A mark is hidden when it is -1 or when another mark already has the same value. A
			// visible mark at 0.75 sits at half of Front's extents.
			bool visible = val != -1;
			foreach (KeyValuePair<Transform, float> l in _marks)
			{
				if (l.Key != null && l.Key != k.Key && l.Value != -1 && l.Value == val)
				{
					visible = false;
					break;
				}
			}
			
			if (visible)
			{
				Vector3 pos = k.Key.localPosition;
				
				if (Vertical)
				{
					pos.y = _frontBounds.extents.y * (val*2-1);
				}
				else
				{
					pos.x = _frontBounds.extents.x * (val*2-1);
				}
				k.Key.localPosition = pos;
			}
			
			k.Key.gameObject.SetActive(visible);
		}
	}
	
	//
	// Algurithm
	//
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake()
	{
		_tr = transform;
		
		foreach (Transform i in _tr)
		{
			if (i.name == "Front") _frontTr = i;
			else if (i.name == "Fronti") _frontiTr = i;
			else if (i.name == "Knob") _knob = i;
			
			else if (i.name == "btnDec") i.GetComponent<Button>().OnClick += (a) => {Value -= 0.2F; return true;};
			else if (i.name == "btnInc") i.GetComponent<Button>().OnClick += (a) => {Value += 0.2F; return true;};
			
			// Used for mark system
			else if (i.name.Contains("mark"))
			{
				// Expects the name to be "mark" followed by an integer, because the first four
				// characters are cut off before parsing. "mark5" gives 5 and grows the array to 6
				// entries.
				int idx = int.Parse(i.name.Remove(0, 4), CultureInfo.InvariantCulture);
				
				if (_marks.Length <= idx)
				{
					Array.Resize(ref _marks, idx + 1);
				}

				_marks[idx] = new KeyValuePair<Transform, float>(i, -1);
			}
		}
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	protected virtual void Start()
	{
		// Stats
		_clrDiff = ClrEnd - ClrStart;
		
		// The box is compared with the mouse offset from the transform in world units, so the
		// object's scale and rotation are not applied.
		_boundsCtrl.center = Vector3.zero;
		_boundsCtrl.extents = Extents;
		
		// Base tween layer stats
		if (_frontTr != null)
		{
			_frontOldScale = _frontTr.localScale;
			_frontOldPos = _frontTr.localPosition;
			_frontBounds = _frontTr.renderer.bounds;
		}
		
		// Instant back tween layer stats
		if (_frontiTr != null)
		{
			_frontiOldScale = _frontiTr.localScale;
			_frontiOldPos = _frontiTr.localPosition;
			_frontiBounds = _frontiTr.renderer.bounds;
		}
		
		// Knob
		if (_knob != null)
		{
			_posKnob = _knob.localPosition;
		}
		
		// Reapplies the value now that the extents and original sizes are known, so the visuals
		// match it.
		Value = _value;
		
		// Marks setup
		for (int i = 0; i < _marks.Length; ++i)
		{
			// Positions the marks; unset ones (-1) are deactivated.
			SetMark (i, _marks[i].Value);
		}
		
	}
	
	/// <summary>
	/// Per-frame algurithm.
	/// </summary>
	protected virtual void Update()
	{
		if (Input.GetMouseButton(0))
		{
			Vector3 m = Camera.main.ScreenToWorldPoint(Input.mousePosition);			
			m -= _tr.position;
			// Sets z to the box's centre so only x and y decide Contains.
			m.z = _boundsCtrl.center.z;
			
			// A grab starts only from a press inside the box, and only if there is a knob.
			if ((!IsPointerOver && _boundsCtrl.Contains(m)) && _knob != null)
			{
				IsPointerOver = true;
				TryKnobBlink();
			}
					
			if (IsPointerOver)
			{
				// Shifts -extents..+extents to 0..2*extents. Example: a pointer at the bottom edge
				// gives 0 and the centre gives 0.5.
				m += _boundsCtrl.extents;
				
				if (Vertical)
				{
					Value = (m.y) / (_boundsCtrl.extents.y*2);
				}
				else
				{
					Value = (m.x) / (_boundsCtrl.extents.x*2);
				}
			}
		}
		else if (IsPointerOver)
		{
			IsPointerOver = false;
			TryKnobBlink();
		}
	}
	
	private void TryKnobBlink()
	{
		if (_knob != null)
		{
			// A texture scale of 0.5 marks a two-frame knob, and the offset picks the frame. If
			// both axes are 0.5, the second assignment wins.
			if (_knob.renderer.sharedMaterial.mainTextureScale.x == 0.5F)
				_knob.renderer.sharedMaterial.mainTextureOffset = new Vector2(IsPointerOver ? 0.5F : 0, 0);
		}
		if (_knob != null)
		{
			if (_knob.renderer.sharedMaterial.mainTextureScale.y == 0.5F)
				_knob.renderer.sharedMaterial.mainTextureOffset = new Vector2(0, IsPointerOver ? 0 : 0.5F);
		}
		
		// Plays the click through the main camera's AudioSource, only when a grab starts.
		if (AudioClick != null && Camera.main != null && Camera.main.audio != null)
		if (IsPointerOver)
			Camera.main.audio.PlayOneShot(AudioClick);
	}
}
