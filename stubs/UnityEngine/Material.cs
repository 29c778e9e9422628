// Stand-in for UnityEngine.Material and Shader (Unity 4): a material holds the properties set on it; _Color always.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal Shader Shader;
		internal Renderer Owner;	// the renderer that instantiated this copy
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();

		internal Material()
		{
		}

		public Material(Shader shader)
		{
			Shader = shader;
		}

		public Material(Material source)
		{
			Name = source.Name;
			Shader = source.Shader;
			_props = new Dictionary<string, object>(source._props);
			_offsets = new Dictionary<string, Vector2>(source._offsets);
			_scales = new Dictionary<string, Vector2>(source._scales);
		}

		public Color color
		{
			get { return _props.TryGetValue("_Color", out object c) ? (Color)c : Color.white; }
			set { _props["_Color"] = value; }
		}

		public Texture mainTexture
		{
			get { return _props.TryGetValue("_MainTex", out object t) ? (Texture)t : null; }
			set { _props["_MainTex"] = value; }
		}

		public Vector2 mainTextureOffset
		{
			get { return _offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; }
			set { _offsets["_MainTex"] = value; }
		}

		public Vector2 mainTextureScale
		{
			get { return _scales.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.one; }
			set { _scales["_MainTex"] = value; }
		}

		public void SetColor(string propertyName, Color color)
		{
			_props[propertyName] = color;
		}

		public void SetFloat(string propertyName, float value)
		{
			_props[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			return _props.TryGetValue(propertyName, out object f) && f is float ? (float)f : 0f;
		}

		public bool HasProperty(string propertyName)
		{
			// _Color always counts, and any other name counts only once it has been set. Unity
			// asks the shader instead, whatever was set.
			return propertyName == "_Color" || _props.ContainsKey(propertyName) || _offsets.ContainsKey(propertyName) || _scales.ContainsKey(propertyName);
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			_offsets[propertyName] = offset;
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			_scales[propertyName] = scale;
		}

		internal override Object CloneAsset()
		{
			return new Material(this) { Name = Name + "(Clone)" };
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		Shader()
		{
		}

		public static Shader Find(string name)
		{
			Shader s;
			// Any name gives a shader, created on first use. Unity's Shader.Find gives null for a
			// name it does not know.
			if (!_shaders.TryGetValue(name, out s)) _shaders[name] = s = new Shader { Name = name, IsAsset = true };
			return s;
		}
	}
}
