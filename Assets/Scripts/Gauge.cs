/*
 * Drives a bar-style gauge built from optional child objects. Setting Value clamps it to 0..1,
 * resizes and retiles a "front" fill and an inverse "ifront" fill, slides a "knob" across its
 * extents, and passes the value to an effect mover. Awake finds the children, and Start records
 * their resting position, scale and renderer bounds. If Value is set before Start runs, it works
 * from zero baselines.
 */
using UnityEngine;

public class Gauge : MonoBehaviour
{
    public delegate void GaugerEventHandler(Gauge sender);

    public Vector2 Extents = Vector2.one;
    public Vector2 Direction = Vector2.right;
    public bool Vertical;
    public event GaugerEventHandler ValueChanged;

    private Transform _tr;
    private Transform _frontTr;
    private Transform _frontiTr;
    private Vector2 _frontOldScl;
    private Vector3 _frontOldPos;
    private Vector2 _ifrontOldScl;
    private Vector3 _ifrontOldPos;
    private Vector2 _tiling;

    private Transform _knobTr;
    private Vector3 _knobOldPos;
    private Bounds _knobBounds;
    private Bounds _boundsFront;
    private Bounds _boundsIFront;
    private ObjectMoverByWaypoints _fx;

    private float _value;

    public float Value
    {
        get
        {
            return _value;
        }
        set
        {
            // Out-of-range input is clamped, so 1.5 stores 1 and -0.2 stores 0.
            _value = Mathf.Clamp01(value);

            // Selects the axis: (1,0) for horizontal, (0,1) for vertical. Lerp with 0 or 1 then
            // keeps the other axis at full scale.
            Vector2 dir = new Vector2();
            dir.x = Vertical ? 0 : 1;
            dir.y = Vertical ? 1 : 0;

            if (_frontTr != null)
            {
                // The center moves back by extents*(1-value) while the scale becomes value, so the
                // low edge stays put. For example, at 0.5 it shifts by half an extent and is half
                // as long.
                _frontTr.localPosition = new Vector3(_frontOldPos.x - _boundsFront.extents.x * (1 - _value) * dir.x,
                                                     _frontOldPos.y - _boundsFront.extents.y * (1 - _value) * dir.y,
                                                     _frontOldPos.z);

                var sc = new Vector2();
                sc.x = Mathf.Lerp(1, _value, dir.x);
                sc.y = Mathf.Lerp(1, _value, dir.y);
                _frontTr.localScale = new Vector3(sc.x * _frontOldScl.x, sc.y * _frontOldScl.y, 1);
                // Matching the texture scale crops the texture instead of squashing it. Because
                // this is sharedMaterial, every object using the same material changes too.
                _frontTr.renderer.sharedMaterial.mainTextureScale = new Vector2(sc.x, sc.y);            
            }

            // Skipped when the renderer bounds recorded in Start had zero size.
            if (_frontiTr != null && _boundsIFront.extents != Vector3.zero)
            {
                // The inverse fill moves forward by extents*value and scales to 1-value, covering
                // the unfilled part. At 0.25 its scale is 0.75 and its texture offset is 0.25,
                // which shows the far end of the texture.
                _frontiTr.localPosition = new Vector3(_ifrontOldPos.x + _boundsIFront.extents.x * _value * dir.x,
                                                      _ifrontOldPos.y + _boundsIFront.extents.y * _value * dir.y,
                                                      _ifrontOldPos.z);

                var sc = new Vector2();
                sc.x = Mathf.Lerp(1, 1 - _value, dir.x);
                sc.y = Mathf.Lerp(1, 1 - _value, dir.y);
                _frontiTr.localScale = new Vector3(sc.x * _ifrontOldScl.x, sc.y * _ifrontOldScl.y, 1);
                _frontiTr.renderer.sharedMaterial.mainTextureScale = new Vector2(sc.x, sc.y);
                _frontiTr.renderer.sharedMaterial.mainTextureOffset = new Vector2(1-sc.x,1-sc.y);
            }

            if (_knobTr != null)
            {
                // d runs from +extents at 0 to -extents at 1. For Extents (2,1), Direction right
                // and value 0.75, d.x is -1, so the knob sits one unit right of its start.
                Vector3 d = (_knobBounds.extents) - (_knobBounds.extents * 2 * _value);
                d.x *= Direction.x;
                d.y *= Direction.y;

                Vector3 pos = _knobOldPos + _knobBounds.center - d;
                pos.z = _knobTr.localPosition.z;
                _knobTr.localPosition = pos;
            }

            if (_fx != null)
            {
                _fx.Value = _value;
                // The effect shows only strictly between empty and full.
                _fx.gameObject.SetActive(_value > 0 && _value < 1);
            }

            if(ValueChanged != null)
                ValueChanged(this);
        }
    }

    protected virtual void Awake()
    {
        _tr = transform;

        _frontTr = _tr.FindChild("front");

        _frontiTr = _tr.FindChild("ifront");

        _knobTr = _tr.FindChild("knob");

        Transform fireTr = _tr.FindChild("fire");
        _fx = fireTr != null ? fireTr.GetComponent<ObjectMoverByWaypoints>() : null;

        _knobBounds = new Bounds();
        _knobBounds.center = Vector3.zero;
        // Extents is read once here, so later changes to it do not move the knob range.
        _knobBounds.extents = Extents;
    }

    protected virtual void Start()
    {
        if (_frontTr != null)
        {
            _frontOldPos = _frontTr.localPosition;
            _frontOldScl = _frontTr.localScale;
            _boundsFront = _frontTr.renderer.bounds;
        }

        if (_frontiTr != null)
        {
            _ifrontOldPos = _frontiTr.localPosition;
            _ifrontOldScl = _frontiTr.localScale;
            _boundsIFront = _frontiTr.renderer.bounds;
        }

        if (_knobTr != null)
        {
            _knobOldPos = _knobTr.localPosition;
        }
    }   

    protected virtual void Update()
    {
    }

    private bool IsPointerOver = false;
}
