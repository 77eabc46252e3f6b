// Stand-in for MiniJSON: real JSON to Hashtable/ArrayList/double/bool/string/null and back, handing on to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// Decoding walks the parsed document recursively, so objects and arrays nest as Hashtable and
/// ArrayList, and text that fails to parse gives null. Encoding recurses the same way, testing
/// strings before enumerables and dictionaries before other enumerables, and writes any unmatched
/// value as its ToString text.
/// </summary>
public static class MiniJSON
{
	public static object jsonDecode(string json)
	{
		if (json == null) return null;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true })) return Value(doc.RootElement);
		}
		catch (JsonException) { return null; }
	}

	static object Value(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable ht = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject()) ht[p.Name] = Value(p.Value);
				return ht;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Value(item));
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	public static string jsonEncode(object json)
	{
		MemoryStream stream = new MemoryStream();
		using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			Write(w, json);
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	static void Write(Utf8JsonWriter w, object o)
	{
		switch (o)
		{
			case null: w.WriteNullValue(); break;
			case string s: w.WriteStringValue(s); break;
			case char c: w.WriteStringValue(c.ToString()); break;
			case bool b: w.WriteBooleanValue(b); break;
			case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); break;
			case double d: w.WriteNumberValue(d); break;
			case decimal m: w.WriteNumberValue(m); break;
			case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); break;
			case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Int64: w.WriteNumberValue(Convert.ToInt64(n)); break;
			case ulong u: w.WriteNumberValue(u); break;
			case IDictionary dict:
				w.WriteStartObject();
				foreach (DictionaryEntry entry in dict) { w.WritePropertyName(entry.Key.ToString()); Write(w, entry.Value); }
				w.WriteEndObject();
				break;
			case IEnumerable items:
				w.WriteStartArray();
				foreach (object item in items) Write(w, item);
				w.WriteEndArray();
				break;
			default: w.WriteStringValue(o.ToString()); break;
		}
	}
}

public static class MiniJSONExtensions
{
	public static object jsonDecode(this string json) => MiniJSON.jsonDecode(json);
}
