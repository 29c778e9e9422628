// Replacement for Prime31.Json (the Prime31 plugins' JSON helper): hands on to System.Text.Json; objects as Dictionary<string,object>, arrays as List<object>.
using System.Collections.Generic;

namespace Prime31
{
	public static class Json
	{
		public static string encode(object obj)
		{
			return Stubs.JsonBridge.Encode(obj);
		}

		/// <summary>Objects as Dictionary&lt;string,object&gt;, arrays as List&lt;object&gt;, numbers as double; null if the text is not JSON.</summary>
		public static object decode(string json)
		{
			return Stubs.JsonBridge.Decode(json, () => new Dictionary<string, object>(), () => new List<object>());
		}
	}
}
