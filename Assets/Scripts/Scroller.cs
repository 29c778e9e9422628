/*
 * Implements a scrolling strip of slots that can be dragged with the mouse or stepped with
 * optional arrow buttons. AddObject parents each slot under the "btnSlider" child and spaces the
 * slots evenly along one axis. While the mouse is held, Update moves the target offset
 * _sliderOffset. After release, it snaps that target to the nearest slot by calling Select. Select
 * clamps the index to the range allowed by SideLimits, raises OnSelect, updates the optional
 * ScrollIndexer and enables or disables the arrows. Every frame the slider transform lerps toward
 * _sliderOffset.
 */
using UnityEngine;
using System.Collections.Generic;

public class Scroller : MonoBehaviour
{
	public enum Directions
	{
		Horizontal,
		Vertical,
		Plain
	}
	
	/// <summary>
	/// Spacing between slots: x is used for Horizontal and y for Vertical. The same value times 0.9
	/// is the snapping tolerance.
	/// </summary>
	public Vector3 Density = new Vector2(6, 0);
	public float ScrollSpeed = 5F;
	/// <summary>
	/// Index of the selected slot. For a non-empty list, Select keeps it in [SideLimits, Count -
	/// SideLimits - 1].
	/// </summary>
	public int LastIndex = 0;
	public Directions Direction = Directions.Horizontal;
	public int SideLimits = 0;	// Amount of slots on each side that cannot be selected.
	
	/// <summary>
	/// Select passes the new index first, then the previous one.
	/// </summary>
	public delegate void OnScrollApplied(Scroller sender, int indexNew, int indexOld);
	public event OnScrollApplied OnSelect;
	
	private Transform _tr;
	public Transform Tr { get { return _tr; } }
	private Transform _trSlider;
	public Transform TrSlider { get { return _trSlider; } }
	
	private readonly List<Transform> _objects = new List<Transform>();
	
	private Button _btnArrowL;
	private Button _btnArrowR;

	private ScrollIndexer _scrollIndexer;
	
	private Vector3 _lastMousePos;
	/// <summary>
	/// Target local position for the slider, which Update lerps toward. It starts at the slider's
	/// own local position.
	/// </summary>
	private Vector3 _sliderOffset;

	//
	// Built-ins
	//
	
	private void Awake()
	{
		_tr = transform;
	
		_trSlider = _tr.FindChild("btnSlider");
		_sliderOffset = _trSlider.localPosition;
		
		if (_tr.FindChild("ScrollIndexer") != null) _scrollIndexer = _tr.FindChild("ScrollIndexer").GetComponent<ScrollIndexer>();
		
		Transform tmp = _tr.FindChild("btnArrowL");
		if (tmp != null)
		{
			_btnArrowL = tmp.GetComponent<Button>();
			// Arrows step one slot at a time; because Select clamps, pressing past the end keeps
			// the selection at the limit.
			_btnArrowL.OnPress += (a) => { IndexDecr(); return true; };
		}
		
		tmp = _tr.FindChild("btnArrowR");
		if (tmp != null)
		{
			_btnArrowR = tmp.GetComponent<Button>();
			_btnArrowR.OnPress += (a) => { IndexIncrease(); return true; };
		}
	}
	
	private void Start()
	{
		if (_scrollIndexer != null)
		{
			_scrollIndexer.Indexes = _objects.Count;
			_scrollIndexer.Index = LastIndex;
		}
	}
	
	private void IndexDecr()
	{
		Select(LastIndex - 1);
	}
	
	private void IndexIncrease()
	{
		Select(LastIndex + 1);
	}
	
	
	// Update is called once per frame
	void Update()
	{		
		// Holding the button
		if (Input.GetMouseButtonDown(0)) _lastMousePos = Input.mousePosition;
		// Drags only while neither arrow is held. The mouse movement is turned into a fraction of
		// the screen and scaled by the orthographic view size. Example: with size 5 and aspect 1.6
		// the view is 16 units wide, so moving the mouse 100 px right on an 800 px screen gives
		// -0.125 and offset.x grows by 2.
		if (Input.GetMouseButton(0) && (_btnArrowL == null || (_btnArrowL != null && !_btnArrowL.IsPressed))
			&& (_btnArrowR == null || (_btnArrowR != null && !_btnArrowR.IsPressed)))
		{
			switch (Direction)
			{
				case Directions.Horizontal:
					float pixelsHoriz = (_lastMousePos - Input.mousePosition).x / Screen.width;
					float worldHorizSize = Camera.main.orthographicSize * Camera.main.aspect * 2;
					_sliderOffset.x -= worldHorizSize * pixelsHoriz;
					
					break;
				case Directions.Vertical:
					float pixelsVert = (_lastMousePos - Input.mousePosition).y / Screen.height;
					float worldVertSize = Camera.main.orthographicSize * 2;
					_sliderOffset.y -= worldVertSize * pixelsVert;
					
					break;
				// Plain drags along x like Horizontal, but the snapping below does nothing for it.
				case Directions.Plain:
					float pixelsPlain = (_lastMousePos - Input.mousePosition).x / Screen.width;
					float worldPlainSize = Camera.main.orthographicSize * Camera.main.aspect * 2;
					_sliderOffset.x -= worldPlainSize * pixelsPlain;
					
					break;
			}
			
			// Smooth repositioning (Move towards)
			_trSlider.localPosition = Vector3.Lerp(_trSlider.localPosition, _sliderOffset, Time.deltaTime * ScrollSpeed);
			
			_lastMousePos = Input.mousePosition;
			
			// Returning here skips snapping, so the slider follows the pointer freely while held.
			return;
		}
		
		// Reaching for the nearest square on bang on target
		if (_objects.Count > SideLimits*2 && LastIndex > -1)
		{
			switch (Direction)
			{
				case Directions.Horizontal:
					// Slots sit at +Density*k, so centring slot k needs the slider at -position.
					float x = -_objects[LastIndex].localPosition.x;
					
					// Not pressing any of the arrows atm.
					if (_btnArrowL != null ? !_btnArrowL.IsPressed : true) 
					if (_btnArrowR != null ? !_btnArrowR.IsPressed : true)
					{
						// Moving towards the right slot/button.
						if (_sliderOffset.x < x)
						{
							for (int i = LastIndex + 1; i < _objects.Count; ++i) 
								if (Mathfx.Approx(_sliderOffset.x, -_objects[i].localPosition.x, Density.x * 0.9F))
									Select(i);
						}
						// Or to the left.
						else if (_sliderOffset.x > x)
						{
							for (int i = LastIndex - 1; i >= 0; --i) 
								if (Mathfx.Approx(_sliderOffset.x, -_objects[i].localPosition.x, Density.x * 0.9F))
									Select(i);
						}
					}
					
					// The target is pinned to the selected slot's centre. If no slot matched, it
					// springs back to the current one.
					_sliderOffset.x = -_objects[LastIndex].localPosition.x;
					
					break;
					
				case Directions.Vertical:
					float y = -_objects[LastIndex].localPosition.y;
					
					// Not pressing any of the arrows atm.
					if ((_btnArrowL != null ? !_btnArrowL.IsPressed : true) && (_btnArrowR != null ? !_btnArrowR.IsPressed : true))
					{
						// Moving towards the right slot/button.
						if (_sliderOffset.y > y)
						{
							for (int i = LastIndex + 1; i < _objects.Count; ++i) 
								if (Mathfx.Approx(_sliderOffset.y, -_objects[i].localPosition.y, Density.y * 0.9F))
									Select(i);
						}
						// Or to the left.
						else if (_sliderOffset.y < y)
						{
							for (int i = LastIndex - 1; i >= 0; --i) 
								if (Mathfx.Approx(_sliderOffset.y, -_objects[i].localPosition.y, Density.y * 0.9F))
									Select(i);
						}
					}
					
					_sliderOffset.y = -_objects[LastIndex].localPosition.y;
	
					break;
				case Directions.Plain:
					break;
			}
		}
		
		// Smooth repositioning (Move towards)
		_trSlider.localPosition = Vector3.Lerp(_trSlider.localPosition, _sliderOffset, Time.deltaTime * ScrollSpeed);
	}
		
	/// <summary>
	/// Add a new object to scroller list.
	/// </summary>
	/// <param name="tr"></param>
	public void AddObject(Transform tr)
	{
		// The new slot's position comes from the count. Example: the third object added
		// horizontally sits at x = 2 * Density.x.
		_objects.Add(tr);
		
		if (_scrollIndexer != null && _scrollIndexer.Indexes != _objects.Count)
			_scrollIndexer.Indexes = _objects.Count;
		
		tr.parent = transform.FindChild("btnSlider");
		
		switch (Direction)
		{
			case Directions.Horizontal:
				tr.localPosition = new Vector3(Density.x * (_objects.Count - 1), 0, 0);	break;
			case Directions.Vertical:
				tr.localPosition = new Vector3(0, -Density.y * (_objects.Count - 1), 0);	break;	// Y axis inverted.
			case Directions.Plain:
				break;
		}

		Button[] tmp = tr.GetComponentsInChildren<Button>();
		foreach (Button btn in tmp)
		{
			if (btn != null)
			{
				// Child buttons get a reference back to this scroller.
				btn.ScrollParent = this;
			}
		}
	}
	
	/// <summary>
	/// Select a new object.
	/// </summary>
	/// <param name="i"></param>
	public void Select(int i)
	{
		// With an empty list nothing changes and no event fires.
		if (_objects.Count == 0) return;
		
		// Example: with 5 slots and SideLimits 1, Select(7) becomes 3. LastIndex is clamped too,
		// so the old index reported to OnSelect is in range. The event fires even when the index
		// does not change.
		i = Mathf.Clamp(i, 0 + SideLimits, _objects.Count - SideLimits - 1);
		LastIndex = Mathf.Clamp(LastIndex, 0 + SideLimits, _objects.Count - 1 - SideLimits);
		
		// Event notification
		if (OnSelect != null) OnSelect(this, i, LastIndex);
		
		LastIndex = i;
		if (_scrollIndexer != null) _scrollIndexer.Index = i;
		
		// Disable Arrows for limit
		if (_btnArrowL != null)
		{
			// Each arrow is disabled at its own limit and re-enabled anywhere else.
			if (LastIndex == 0 + SideLimits)
			{
				_btnArrowL.Enabled = false;
			}
			else if (!_btnArrowL.Enabled) _btnArrowL.Enabled = true;
		}
		
		if (_btnArrowR != null)
		{
			if (LastIndex == _objects.Count - SideLimits - 1)
			{
				_btnArrowR.Enabled = false;
			}
			else if (!_btnArrowR.Enabled) _btnArrowR.Enabled = true;
		}
	}
	
	/// <summary>
	/// Move the scroller *without* smooth animation.
	/// </summary>
	/// <param name="i"></param>
	public void Reset(int i = 0)
	{
		// Select runs first so LastIndex is clamped before it is used to index _objects.
		Select(i);
		if (_objects.Count == 0) return;
		
		switch (Direction)
		{
			case Directions.Horizontal:
				_sliderOffset.x = -_objects[LastIndex].localPosition.x;	break;
			case Directions.Vertical:
				_sliderOffset.y = -_objects[LastIndex].localPosition.y;	break;
		}
		
		// Sets the position directly instead of lerping. In Plain only the selection changes.
		if (_trSlider != null) _trSlider.localPosition = _sliderOffset;
	}
	
	/// <summary>
	/// Get if the slider has settled on the selected slot.
	/// </summary>
	public bool IsNotMoving()
	{
		if (_objects.Count == 0) return true;
		// Compares the negated slider position with the selected slot's position, within 0.1.
		if (Direction == Directions.Vertical) return Mathfx.Approx(-_trSlider.localPosition.y, _objects[LastIndex].localPosition.y, 0.1F);
		return Mathfx.Approx(-_trSlider.localPosition.x, _objects[LastIndex].localPosition.x, 0.1F);
	}
	
	/// <summary>
	/// Clear all slots.
	/// </summary>
	public void Clear()
	{
		foreach (Transform t in _objects)
			Destroy(t.gameObject);
		
		_objects.Clear();
		_trSlider.localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// When Enable or Re-Enable.
	/// </summary>
	void OnEnable()
	{
		// Runs again on every re-enable: it re-raises OnSelect, restores the arrow states and
		// jumps the slider to its target.
		Select(LastIndex);
		_trSlider.localPosition = _sliderOffset;
	}
}
