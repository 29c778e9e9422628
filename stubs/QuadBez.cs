// Replacement for QuadBez (the Unify-wiki quadratic Bezier helper): a curve from St to En pulled toward Ctrl.
using UnityEngine;

public class QuadBez
{
	public Vector3 St;
	public Vector3 En;
	public Vector3 Ctrl;

	public QuadBez(Vector3 st, Vector3 en, Vector3 ctrl)
	{
		St = st;
		En = en;
		Ctrl = ctrl;
	}

	/// <summary>The point at t (0 = St, 1 = En): (1-t)²·St + 2(1-t)t·Ctrl + t²·En.</summary>
	public Vector3 Interp(float t)
	{
		float u = 1f - t;
		return St * (u * u) + Ctrl * (2f * u * t) + En * (t * t);
	}

	/// <summary>Draws nothing: there are no gizmos outside the editor.</summary>
	public void GizmoDraw(float t)
	{
	}
}
