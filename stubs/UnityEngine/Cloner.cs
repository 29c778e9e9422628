// Stand-in for Unity's Instantiate: clones a hierarchy and copies each component's serialized fields.
#pragma warning disable SYSLIB0050 // IsSerializable/IsNotSerialized: Unity's own serialization rules, not BinaryFormatter
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, bool posed, Vector3 position, Quaternion rotation, bool keepName)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.Go;
			if (src is null) return original.CloneAsset();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> pairs = new List<Component>();
			GameObject root = CloneTree(src, null, map, pairs);
			if (!keepName) root.Name = src.Name + "(Clone)";
			root.Tr.LocalPosition = posed ? position : src.Tr.position;
			root.Tr.LocalRotation = Quaternion.Normalized(posed ? rotation : src.Tr.rotation);
			for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map, 0);
			Engine.Activate(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs)
		{
			GameObject go = new GameObject(src.Name, false) { ActiveSelf = src.ActiveSelf, NeverEmpty = src.NeverEmpty };
			map[src] = go;
			map[src.Tr] = go.Tr;
			go.Tr.LocalPosition = src.Tr.LocalPosition;
			go.Tr.LocalRotation = src.Tr.LocalRotation;
			go.Tr.LocalScale = src.Tr.LocalScale;
			if (parent is not null)
			{
				go.Tr.Parent = parent;
				parent.Children.Add(go.Tr);
			}
			foreach (Component c in src.Components)
			{
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				map[c] = n;
				pairs.Add(c);
				pairs.Add(n);
			}
			foreach (Transform child in src.Tr.Children) CloneTree(child.Go, go.Tr, map, pairs);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
			if (src is Behaviour b) ((Behaviour)dst).Enabled = b.Enabled;
		}

		// References into the copied hierarchy point to the copies; arrays and lists are new; [Serializable] classes are copied.
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null [Serializable] class field stays null in the copy. Unity's serializer has no
			// null for such a field, so the clone gets a new instance.
			if (v is null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Array a)
			{
				Array copy = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) copy.Add(CopyValue(e, map, depth));
				return copy;
			}
			if (depth < 7 && IsCustomSerializable(t))
			{
				object copy = Activator.CreateInstance(t, true);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			return v;
		}

		// The fields Instantiate copies: all of an engine component's state; Unity's serialized fields of scripts.
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] result;
			if (_fields.TryGetValue(type, out result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine";
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (engine || IsSerialized(f)) list.Add(f);
			}
			result = list.ToArray();
			_fields[type] = result;
			return result;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsElementType(t.GetGenericArguments()[0]);
			return IsElementType(t);
		}

		static bool IsElementType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray || t.IsGenericType) return false;
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			return IsCustomSerializable(t);
		}

		static bool IsCustomSerializable(Type t)
		{
			return t.IsSerializable && !t.IsAbstract && !t.IsInterface && t.Assembly != typeof(object).Assembly
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);
		}
	}
}
