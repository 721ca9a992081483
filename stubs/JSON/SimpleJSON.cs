// Stand-in for SimpleJSON: a tree of nodes (objects, arrays, values) parsed by System.Text.Json.
// A missing key reads as a node that compares equal to null and is added when assigned to.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode
	{
		public virtual JSONNode this[string aKey] { get { return null; } set { } }
		public virtual JSONNode this[int aIndex] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }

		public int AsInt { get { int v; return int.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : (int)AsFloat; } }
		public float AsFloat { get { float v; return float.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : 0f; } }

		internal virtual bool IsMissing { get { return false; } }
		internal virtual void Write(StringBuilder sb) { }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		public static bool operator ==(JSONNode a, object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.IsMissing;
			if (b == null) return aNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object o) { return this == o; }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal static void Quote(StringBuilder sb, string s) { sb.Append(JsonSerializer.Serialize(s)); }
	}

	public class JSONClass : JSONNode
	{
		readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get { JSONNode n; return dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey); }
			set { dict[aKey] = value; }
		}

		public override int Count { get { return dict.Count; } }
		public IEnumerable<string> Keys { get { return dict.Keys; } }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> pair in dict)
			{
				if (!first) sb.Append(',');
				first = false;
				Quote(sb, pair.Key);
				sb.Append(':');
				pair.Value.Write(sb);
			}
			sb.Append('}');
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> list = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			// An index outside the list gives a real null here, so reading .Value from it throws;
			// SimpleJSON gives a lazy node instead, which compares equal to null and reads as an
			// empty string.
			get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : null; }
			set { if (aIndex >= 0 && aIndex < list.Count) list[aIndex] = value; else list.Add(value); }
		}

		public override int Count { get { return list.Count; } }
		public void Add(JSONNode node) { list.Add(node); }
		public IEnumerable<JSONNode> Children { get { return list; } }

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				list[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	/// <summary>A value: a string, or a number or boolean kept as its text.</summary>
	public class JSONData : JSONNode
	{
		string data;
		readonly bool quoted;

		public JSONData(string aData) { data = aData; quoted = true; }
		public JSONData(int aData) { data = aData.ToString(CultureInfo.InvariantCulture); }
		internal JSONData(string aData, bool isQuoted) { data = aData; quoted = isQuoted; }

		public override string Value { get { return data; } set { data = value; } }

		internal override void Write(StringBuilder sb)
		{
			if (quoted) Quote(sb, data);
			else sb.Append(data);
		}
	}

	/// <summary>What a missing key reads as: null to comparisons; assigning through it adds the key.</summary>
	class JSONLazyCreator : JSONNode
	{
		readonly JSONNode parent;
		readonly string key;

		public JSONLazyCreator(JSONNode parent, string key) { this.parent = parent; this.key = key; }

		internal override bool IsMissing { get { return true; } }

		/// <summary>
		/// Only string keys create entries through a missing node here; indexing it by number reads
		/// null and ignores assignment, where SimpleJSON's lazy node would create an array.
		/// </summary>
		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { JSONClass c = new JSONClass(); c[aKey] = value; parent[key] = c; }
		}

		internal override void Write(StringBuilder sb) { sb.Append("null"); }
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			using (JsonDocument doc = JsonDocument.Parse(aJSON, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
				return From(doc.RootElement);
		}

		static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JSONClass c = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject()) c[p.Name] = From(p.Value);
					return c;
				case JsonValueKind.Array:
					JSONArray a = new JSONArray();
					foreach (JsonElement item in e.EnumerateArray()) a.Add(From(item));
					return a;
				case JsonValueKind.String:
					return new JSONData(e.GetString());
				default:
					return new JSONData(e.GetRawText(), false);
			}
		}
	}
}
