// Replacement for Procurios.Public.JSON (Procurios' public JSON class): hands on to System.Text.Json; objects as Hashtable, arrays as ArrayList.
using System.Collections;

namespace Procurios.Public
{
	public static class JSON
	{
		/// <summary>Objects as Hashtable, arrays as ArrayList, numbers as double; null if the text is not JSON.</summary>
		public static object JsonDecode(string json)
		{
			return Stubs.JsonBridge.Decode(json, () => new Hashtable(), () => new ArrayList());
		}

		/// <summary>Hashtable/IDictionary, ArrayList/IList, strings, numbers, bools and null as JSON text.</summary>
		public static string JsonEncode(object json)
		{
			return Stubs.JsonBridge.Encode(json);
		}
	}
}
