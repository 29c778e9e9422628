/*
 * Holds a two-dimensional range as Min and Max corners, both zero by default.
 */
using UnityEngine;

[RequireComponent(typeof(GUITexture))]
[ExecuteInEditMode]
public class Boundary
{
    public Vector2 Min = Vector2.zero, Max = Vector2.zero;
}
