// Stand-in for Boomlagoon.JSON: objects, arrays and values parsed by System.Text.Json, with the Int
// and Float readers this project added to JSONValue.
using System.Collections.Generic;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public enum JSONValueType { String, Number, Object, Array, Boolean, Null }

	public class JSONValue
	{
		public JSONValueType Type { get; private set; }
		public string Str { get; set; }
		public double Number { get; set; }
		public JSONObject Obj { get; set; }
		public JSONArray Array { get; set; }
		public bool Boolean { get; set; }

		/// <summary>The number, as a whole number.</summary>
		public int Int { get { return (int)System.Math.Round(Number); } }
		public float Float { get { return (float)Number; } }

		internal static JSONValue From(JsonElement e)
		{
			JSONValue v = new JSONValue();
			switch (e.ValueKind)
			{
				case JsonValueKind.String: v.Type = JSONValueType.String; v.Str = e.GetString(); break;
				case JsonValueKind.Number: v.Type = JSONValueType.Number; v.Number = e.GetDouble(); break;
				case JsonValueKind.Object: v.Type = JSONValueType.Object; v.Obj = JSONObject.From(e); break;
				case JsonValueKind.Array: v.Type = JSONValueType.Array; v.Array = JSONArray.From(e); break;
				case JsonValueKind.True: v.Type = JSONValueType.Boolean; v.Boolean = true; break;
				case JsonValueKind.False: v.Type = JSONValueType.Boolean; v.Boolean = false; break;
				default: v.Type = JSONValueType.Null; break;
			}
			return v;
		}

		public override string ToString()
		{
			switch (Type)
			{
				case JSONValueType.String: return Str;
				case JSONValueType.Number: return Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
				case JSONValueType.Boolean: return Boolean ? "true" : "false";
				// Objects and arrays print as "{...}" and "[...]" in this stub, whereas
				// Boomlagoon's ToString writes out their full JSON text.
				case JSONValueType.Object: return "{...}";
				case JSONValueType.Array: return "[...]";
				default: return "null";
			}
		}
	}

	public class JSONArray
	{
		readonly List<JSONValue> values = new List<JSONValue>();

		public int Length { get { return values.Count; } }
		public JSONValue this[int index] { get { return values[index]; } set { values[index] = value; } }

		internal static JSONArray From(JsonElement e)
		{
			JSONArray a = new JSONArray();
			foreach (JsonElement item in e.EnumerateArray()) a.values.Add(JSONValue.From(item));
			return a;
		}
	}

	public class JSONObject
	{
		readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		/// <summary>Null when the text is not a JSON object.</summary>
		public static JSONObject Parse(string jsonString)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(jsonString, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
					return doc.RootElement.ValueKind == JsonValueKind.Object ? From(doc.RootElement) : null;
			}
			catch (JsonException)
			{
				return null;
			}
		}

		internal static JSONObject From(JsonElement e)
		{
			JSONObject o = new JSONObject();
			foreach (JsonProperty p in e.EnumerateObject()) o.values[p.Name] = JSONValue.From(p.Value);
			return o;
		}

		public bool ContainsKey(string key) { return values.ContainsKey(key); }

		/// <summary>Null when the key is missing.</summary>
		public JSONValue GetValue(string key) { JSONValue v; return values.TryGetValue(key, out v) ? v : null; }
		public JSONObject GetObject(string key) { JSONValue v = GetValue(key); return v != null ? v.Obj : null; }
		public JSONArray GetArray(string key) { JSONValue v = GetValue(key); return v != null ? v.Array : null; }
	}
}
