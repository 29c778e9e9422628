using System.Collections.Generic;
using UnityEngine;

/// <summary>Button in the world, pressed by the mouse (touch) over its rectangle</summary>
public class Button : MonoBehaviour
{
	#region public events

	public delegate bool ButtonEventHandler(Button sender);

	/// <summary>Released over the button after a press</summary>
	public event ButtonEventHandler OnClick;
	/// <summary>Pressed; handlers see the state before the press</summary>
	public event ButtonEventHandler OnPress;

	#endregion

	#region private fields

	static readonly List<Button> _live = new List<Button>();

	private Transform _tr;
	private bool _isPressed;
	private bool _enabled = true;
	private bool _held;
	private bool _handled;
	private float _timePress = -1;

	#endregion

	#region public fields and properties

	/// <summary>Each press flips IsPressed instead of holding it</summary>
	public bool Toggle;
	/// <summary>Multiplies the hit area</summary>
	public Vector2 ExtentMul = Vector2.one;
	public bool AllowBlink = true;

	public Transform Tr
	{
		get
		{
			if (_tr == null)
				_tr = transform;
			return _tr;
		}
	}

	public bool IsPressed
	{
		get { return _isPressed; }
		set { _isPressed = value; }
	}

	/// <summary>Takes input only when true</summary>
	public bool Enabled
	{
		get { return _enabled; }
		set { _enabled = value; }
	}

	public object UserData { get; set; }

	public Scroller ScrollParent { get; set; }

	#endregion

	#region public methods

	/// <summary>The active, enabled button under the point (x, y) that takes this press (a handled press or a click to come), or null</summary>
	public static Button CheckPressed(Vector3 worldPos)
	{
		// Walks a copy, because handlers can enable or disable buttons and so change _live during
		// the loop.
		foreach (Button btn in _live.ToArray())
			if (btn != null && btn._enabled && btn.Contains(worldPos))
			{
				btn.TakePress();
				if (btn._handled)
					return btn;
			}
		return null;
	}

	public void TryClick()
	{
		Raise(OnClick);
	}

	public void TryPress()
	{
		Raise(OnPress);
	}

	#endregion

	#region private methods

	void Awake()
	{
		_tr = transform;
	}

	void OnEnable()
	{
		if (!_live.Contains(this))
			_live.Add(this);
	}

	void OnDisable()
	{
		_live.Remove(this);
		// A button disabled while held never sees the release, so a non-toggle button is let up
		// here.
		if (_held && !Toggle)
			_isPressed = false;
		_held = false;
	}

	void OnDestroy()
	{
		_live.Remove(this);
	}

	bool Raise(ButtonEventHandler handler)
	{
		bool handled = false;
		if (handler != null)
			foreach (ButtonEventHandler h in handler.GetInvocationList())
				handled |= h(this);
		return handled;
	}

	/// <summary>Takes the pointer's press of this frame once</summary>
	void TakePress()
	{
		// Update and CheckPressed can both get here in the same frame; the time stamp makes the
		// press count only once.
		if (!Input.GetMouseButtonDown(0) || _timePress == Time.time)
			return;

		_timePress = Time.time;
		_held = true;
		// A press counts as handled if any OnPress handler returned true, or if anything listens
		// to OnClick at all.
		_handled = Raise(OnPress) || OnClick != null;
		if (_held)
			_isPressed = !Toggle || !_isPressed;
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0) && _enabled && MouseOver())
			TakePress();

		if (_held && Input.GetMouseButtonUp(0))
		{
			_held = false;
			if (!Toggle)
				_isPressed = false;
			if (_enabled && MouseOver())
				TryClick();
		}
	}

	bool MouseOver()
	{
		Camera cam = Camera.main;
		return cam != null && Contains(cam.ScreenToWorldPoint(Input.mousePosition));
	}

	bool Contains(Vector3 point)
	{
		Vector3 scale = _tr.lossyScale;
		Vector3 center = _tr.position;

		// Axis-aligned box of lossyScale times ExtentMul around the position, ignoring rotation
		// and z. Scale (2, 1) gives half-extents 1 and 0.5.
		return Mathf.Abs(point.x - center.x) <= Mathf.Abs(0.5f * scale.x * ExtentMul.x)
			&& Mathf.Abs(point.y - center.y) <= Mathf.Abs(0.5f * scale.y * ExtentMul.y);
	}

	#endregion
}
