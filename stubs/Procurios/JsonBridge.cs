// Shared by the two JSON replacements (Procurios.Public.JSON, Prime31.Json): converts between System.Text.Json and plain objects.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Stubs
{
	/// <summary>Reads JSON into caller-chosen containers and writes dictionaries, lists and scalars as JSON.</summary>
	internal static class JsonBridge
	{
		/// <summary>Parses the text; objects and arrays come from the given factories, numbers are double. Null if the text is not JSON.</summary>
		public static object Decode(string json, Func<IDictionary> newObject, Func<IList> newArray)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return Read(doc.RootElement, newObject, newArray);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Encode(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				JsonWriterOptions options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
				{
					Write(writer, value);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static object Read(JsonElement e, Func<IDictionary> newObject, Func<IList> newArray)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					IDictionary obj = newObject();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						obj[p.Name] = Read(p.Value, newObject, newArray);
					}
					return obj;

				case JsonValueKind.Array:
					IList list = newArray();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(Read(item, newObject, newArray));
					}
					return list;

				case JsonValueKind.String:
					return e.GetString();

				case JsonValueKind.Number:
					return e.GetDouble();

				case JsonValueKind.True:
					return true;

				case JsonValueKind.False:
					return false;

				default:
					return null;
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null)
			{
				w.WriteNullValue();
			}
			else if (value is string || value is char || value is Enum)
			{
				w.WriteStringValue(value.ToString());
			}
			else if (value is bool)
			{
				w.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					Write(w, item);
				}
				w.WriteEndArray();
			}
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
			{
				w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else if (value is ulong)
			{
				w.WriteNumberValue((ulong)value);
			}
			else if (value is float || value is double || value is decimal)
			{
				w.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			else
			{
				// Any other type is written as its invariant text, where Procurios' JsonEncode
				// gives null for a value it cannot serialize.
				w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}
	}
}
