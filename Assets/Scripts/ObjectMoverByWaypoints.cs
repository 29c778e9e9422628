/*
 * Moves the object along a quadratic curve built from the three Waypoints, placed wherever Value
 * is set.
 */
using UnityEngine;

public class ObjectMoverByWaypoints : MonoBehaviour
{
	public Vector3[] Waypoints = new Vector3[3];

	Transform _tr;
	QuadBez _spline;
	
	public float Value
	{
		set
		{
			if (_tr != null)
				_tr.localPosition = _spline.Interp (Mathf.Clamp01(value));
		}
	}

	protected virtual void Awake()
	{
		_tr = transform;
		
		// The Waypoints are read only here, so later edits do not change the curve.
		_spline = new QuadBez(Waypoints[0], Waypoints[2], Waypoints[1]);
	}
	
	protected virtual void Start()
	{}
	
	protected virtual void Update()
	{}
}
