// Stand-in for UnityEngine.Rect, Bounds and Matrix4x4 (Unity 4): plain value types.
using System;

namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float left, float top, float width, float height)
		{
			x = left;
			y = top;
			this.width = width;
			this.height = height;
		}
	}

	public struct Bounds
	{
		public Vector3 center, extents;

		internal Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			extents = size * 0.5f;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
			set { extents = value * 0.5f; }
		}

		public bool Contains(Vector3 point)
		{
			return Math.Abs(point.x - center.x) <= extents.x && Math.Abs(point.y - center.y) <= extents.y && Math.Abs(point.z - center.z) <= extents.z;
		}
	}

	// Holds a world pose (translation, rotation, scale); no members are used.
	public struct Matrix4x4
	{
		internal Vector3 Position, Scale;
		internal Quaternion Rotation;

		internal Matrix4x4(Vector3 position, Quaternion rotation, Vector3 scale)
		{
			Position = position;
			Rotation = rotation;
			Scale = scale;
		}
	}
}
