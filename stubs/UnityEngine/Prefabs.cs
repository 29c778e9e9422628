// Stand-in for Unity's prefab assets: templates built from Resources/prefabs.txt, and blanks for missing art.
//   line:  path = token token ...        ('#' starts a comment; blank lines are ignored)
//   token: [child/path:]Component  or  [child/path:]Component.field=value  (also [child/path:]GameObject.activeSelf=false)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	internal static class Prefabs
	{
		static Dictionary<string, string> _lines;
		static readonly Dictionary<string, GameObject> _templates = new Dictionary<string, GameObject>();
		static Dictionary<string, Type> _types;
		static bool _loadedDlls;
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static void Reset()
		{
			_lines = null;
			_templates.Clear();
		}

		static Dictionary<string, string> Lines
		{
			get
			{
				if (_lines != null) return _lines;
				_lines = new Dictionary<string, string>();
				string file = Path.Combine(Resources.Root, "prefabs.txt");
				if (!File.Exists(file)) return _lines;
				foreach (string raw in File.ReadAllLines(file))
				{
					string line = raw;
					int hash = line.IndexOf('#');
					if (hash >= 0) line = line.Substring(0, hash);
					int eq = line.IndexOf('=');
					string path = (eq >= 0 ? line.Substring(0, eq) : line).Trim();
					if (path.Length > 0) _lines[path] = eq >= 0 ? line.Substring(eq + 1) : "";
				}
				return _lines;
			}
		}

		// The template of a prefab line (not in the scene), or null when the path is not listed.
		internal static GameObject Template(string path)
		{
			GameObject t;
			if (_templates.TryGetValue(path, out t)) return t;
			string tokens;
			if (!Lines.TryGetValue(path, out tokens)) return null;
			t = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true) { NeverEmpty = true };
			_templates[path] = t;
			foreach (string token in tokens.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			{
				try
				{
					Apply(t, token);
				}
				catch (Exception e)
				{
					Debug.LogError("prefabs.txt: " + path + ": token '" + token + "': " + e.Message);
				}
			}
			return t;
		}

		static void Apply(GameObject root, string token)
		{
			GameObject go = root;
			int colon = token.IndexOf(':'), eq = token.IndexOf('=');
			if (colon >= 0 && (eq < 0 || colon < eq))
			{
				go = root.Tr.FindChild(token.Substring(0, colon)).Go;
				token = token.Substring(colon + 1);
				if (token.Length == 0) return;
			}
			string field = null, value = null;
			eq = token.IndexOf('=');
			if (eq >= 0)
			{
				value = token.Substring(eq + 1);
				token = token.Substring(0, eq);
			}
			int dot = token.IndexOf('.');
			if (dot >= 0)
			{
				field = token.Substring(dot + 1);
				token = token.Substring(0, dot);
			}
			if (field != null && value == null) throw new FormatException("missing '=value'");
			if (token == "GameObject" && field == "activeSelf")
			{
				go.SetActive((bool)Parse(value, typeof(bool)));
				return;
			}
			Type type = ComponentType(token);
			if (type == null) throw new TypeLoadException("no component type named " + token);
			Component c = go.Find(type) ?? go.AddComponentInternal(GameObject.Concrete(type), true);
			if (field != null) SetMember(c, field, value);
		}

		static void SetMember(object target, string member, string value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(member, Any | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(target, Parse(value, f.FieldType));
					return;
				}
				PropertyInfo p = t.GetProperty(member, Any | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite)
				{
					p.SetValue(target, Parse(value, p.PropertyType));
					return;
				}
			}
			throw new MissingMemberException(target.GetType().Name + " has no field or settable property " + member);
		}

		static object Parse(string value, Type type)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (type.IsEnum) return Enum.Parse(type, value, true);
			if (type.IsPrimitive || type == typeof(string)) return Convert.ChangeType(value, type, inv);
			if (type == typeof(GameObject))
			{
				GameObject t = Template(value);
				if (t is null) throw new ArgumentException("no prefab " + value);
				return t;
			}
			if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)) return Resources.Placeholder(type, value);
			if (type != typeof(Vector2) && type != typeof(Vector3) && type != typeof(Color))
				throw new NotSupportedException("can't set a " + type.Name + " from prefabs.txt");
			string[] parts = value.Split(',');
			float[] n = new float[4];
			for (int i = 0; i < parts.Length && i < 4; i++) n[i] = float.Parse(parts[i], inv);
			if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
			if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
			return new Color(n[0], n[1], n[2], parts.Length > 3 ? n[3] : 1f);
		}

		// A component type by its simple name, from every loaded assembly (and the *.dll beside this one).
		static Type ComponentType(string name)
		{
			Type t;
			if (_types == null) _types = IndexTypes();
			if (_types.TryGetValue(name, out t)) return t;
			if (!_loadedDlls)
			{
				_loadedDlls = true;
				foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
				{
					try
					{
						Assembly.LoadFrom(dll);
					}
					catch (Exception)
					{
					}
				}
			}
			_types = IndexTypes();
			return _types.TryGetValue(name, out t) ? t : null;
		}

		static Dictionary<string, Type> IndexTypes()
		{
			Dictionary<string, Type> index = new Dictionary<string, Type>();
			Assembly stubs = typeof(Component).Assembly;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic || (a != stubs && Array.Find(a.GetReferencedAssemblies(), r => r.Name == stubs.GetName().Name) == null)) continue;
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
					if (t != null && typeof(Component).IsAssignableFrom(t) && !index.ContainsKey(t.Name)) index[t.Name] = t;
			}
			return index;
		}

		// Null public (or [SerializeField]) fields of art types, and null elements of such arrays, get blanks named after the field.
		internal static void FillPlaceholders(Component c)
		{
			for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Any | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
					if (!(ft == typeof(GameObject) || ft == typeof(Material) || ft == typeof(Texture) || ft == typeof(Texture2D)
						|| ft == typeof(AudioClip) || ft == typeof(Font) || ft == typeof(Mesh)) || !Cloner.IsSerialized(f)) continue;
					if (f.GetValue(c) is Array a)
					{
						for (int i = 0; i < a.Length; i++)
							if (a.GetValue(i) is null) a.SetValue(Blank(ft, f.Name + i), i);
					}
					else if (!f.FieldType.IsArray && f.GetValue(c) is null) f.SetValue(c, Blank(ft, f.Name));
				}
		}

		internal static Object Blank(Type type, string name)
		{
			Object o;
			if (type == typeof(GameObject)) o = new GameObject(name, true) { NeverEmpty = true };
			else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(64, 64);
			else o = (Object)Activator.CreateInstance(type, true);
			o.Name = name;
			o.IsAsset = true;
			return o;
		}
	}
}
