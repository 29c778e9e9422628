// Stand-in for UnityEngine.Object (Unity 4): names, cloning, destruction and null-equality of destroyed objects.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Has no implicit bool conversion, unlike Unity, where if (obj) tests that it is alive.
	/// </summary>
	public class Object
	{
		internal string Name = "";
		internal bool Destroyed;
		internal bool IsAsset;

		public string name
		{
			get
			{
				Component c = this as Component;
				return c != null && c.Go is not null ? c.Go.Name : Name;
			}
			set
			{
				Component c = this as Component;
				if (c != null && c.Go is not null) c.Go.Name = value;
				else Name = value;
			}
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity, false);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, true, position, rotation, false);
		}

		public static void Destroy(Object obj)
		{
			Engine.Destroy(obj, false);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.Destroy(obj, true);
		}

		// A copy of a non-GameObject object (Material, Texture2D, ...), as Instantiate makes it.
		internal virtual Object CloneAsset()
		{
			Object o = (Object)MemberwiseClone();
			o.Destroyed = false;
			o.IsAsset = false;
			o.Name = Name + "(Clone)";
			return o;
		}

		public static bool operator ==(Object a, Object b)
		{
			if (a is null && b is null) return true;
			if (a is null) return b.Destroyed;
			if (b is null) return a.Destroyed;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Reference equality only: unlike Unity, a destroyed object's Equals(null) is false here.
		/// </summary>
		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}
	}
}
