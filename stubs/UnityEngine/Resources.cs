// Stand-in for UnityEngine.Resources and TextAsset (Unity 4): text from Resources/, prefabs from prefabs.txt, blank art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
		static readonly Type[] Art = { typeof(Texture), typeof(Texture2D), typeof(Material), typeof(AudioClip), typeof(Font), typeof(Mesh) };

		internal static string Root
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance == typeof(TextAsset))
			{
				// Only .xml and .txt files are read here, unlike Unity, whose text assets also
				// come from .bytes, .json and other extensions.
				foreach (string ext in new[] { ".xml", ".txt" })
				{
					string file = Path.Combine(Root, path + ext);
					if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { Name = LastSegment(path) };
				}
				return null;
			}
			if (systemTypeInstance == typeof(GameObject)) return Prefabs.Template(path);
			if (Array.IndexOf(Art, systemTypeInstance) >= 0) return Placeholder(systemTypeInstance, path);
			return null;
		}

		/// <summary>
		/// Frees nothing here, unlike Unity, which unloads the assets no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		// The blank asset of this path and type (the same object each time).
		internal static Object Placeholder(Type type, string path)
		{
			string key = type.FullName + ":" + path;
			Object o;
			if (!_cache.TryGetValue(key, out o)) _cache[key] = o = Prefabs.Blank(type, LastSegment(path));
			return o;
		}

		static string LastSegment(string path)
		{
			return path.Substring(path.LastIndexOf('/') + 1);
		}

		internal static void Reset()
		{
			_cache.Clear();
		}
	}

	public class TextAsset : Object
	{
		readonly string _text;

		internal TextAsset(string text)
		{
			_text = text;
		}

		public string text
		{
			get { return _text; }
		}
	}
}
