// Stand-in for UnityEngine.Transform (Unity 4): hierarchy and pose, no rendering.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 LocalPosition;
		internal Quaternion LocalRotation = Quaternion.identity;
		internal Vector3 LocalScale = Vector3.one;
		internal Transform Parent;
		internal readonly List<Transform> Children = new List<Transform>();

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return LocalPosition; }
			set { LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return LocalRotation; }
			set { LocalRotation = Quaternion.Normalized(value); }
		}

		public Vector3 localScale
		{
			get { return LocalScale; }
			set { LocalScale = value; }
		}

		public Vector3 position
		{
			get { return Parent is null ? LocalPosition : Parent.TransformPoint(LocalPosition); }
			set { LocalPosition = Parent is null ? value : Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return Parent is null ? LocalRotation : Parent.rotation * LocalRotation; }
			set { LocalRotation = Quaternion.Normalized(Parent is null ? value : Quaternion.Inverse(Parent.rotation) * value); }
		}

		public Vector3 lossyScale
		{
			get { return Parent is null ? LocalScale : Vector3.Scale(LocalScale, Parent.lossyScale); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get { return new Matrix4x4(position, rotation, lossyScale); }
		}

		public Transform parent
		{
			get { return Parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return Children.Count; }
		}

		public Transform GetChild(int index)
		{
			return Children[index];
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < Children.Count; i++) yield return Children[i];
		}

		// Path with '/'; inside prefab/scene objects a missing child is made blank.
		public Transform FindChild(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.Children)
					if (c.Go.Name == part)
					{
						found = c;
						break;
					}
				if (found is null)
				{
					// Unity always returns null for a missing child, but here only an object
					// without NeverEmpty does.
					if (!t.Go.NeverEmpty) return null;
					found = new GameObject(part, t.Go.Template) { NeverEmpty = true }.Tr;
					found.SetParent(t, false);
				}
				t = found;
			}
			return t;
		}

		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		public void Rotate(Vector3 eulerAngles)
		{
			localRotation = LocalRotation * Quaternion.Euler(eulerAngles);
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = LocalPosition + LocalRotation * Vector3.Scale(LocalScale, point);
			return Parent is null ? p : Parent.TransformPoint(p);
		}

		internal Vector3 InverseTransformPoint(Vector3 point)
		{
			if (Parent is not null) point = Parent.InverseTransformPoint(point);
			return Vector3.Divide(Quaternion.Inverse(LocalRotation) * (point - LocalPosition), LocalScale);
		}

		internal void SetParent(Transform value, bool keepWorld)
		{
			if (value is not null && value.Destroyed) value = null;
			if (ReferenceEquals(value, Parent)) return;
			// A parent inside this transform's own subtree is silently ignored here, whereas Unity
			// also refuses it but logs an error.
			for (Transform p = value; p is not null; p = p.Parent)
				if (ReferenceEquals(p, this)) return;
			bool was = Go.Live;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (Parent is not null) Parent.Children.Remove(this);
			Parent = value;
			if (value is not null) value.Children.Add(this);
			if (keepWorld)
			{
				position = pos;
				rotation = rot;
				LocalScale = value is null ? scale : Vector3.Divide(scale, value.lossyScale);
			}
			Engine.ActiveChanged(Go, was);
		}
	}
}
