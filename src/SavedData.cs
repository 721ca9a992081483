/*
 * Converts a subclass's public fields to and from JSON through reflection and stores the text in
 * PlayerPrefs. Fields picks which fields take part; ToNode walks the object graph into JSON nodes,
 * and Fill with FromNode walks parsed nodes back, setting only the fields whose names appear.
 * Loading applies Clear first, so stored values overlay its defaults. Nested plain objects are
 * filled in place, while arrays, lists and dictionaries are rebuilt from the JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Base of the game's plain saved data: the public fields, lists and dictionaries of serializable
/// classes included, written as JSON and kept in PlayerPrefs under a key. Reading is loose: unknown
/// keys are skipped, missing ones keep their values, and comments and trailing commas are allowed.
/// </summary>
[System.Serializable]
public class SavedData {

	static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions {
		AllowTrailingCommas = true,
		CommentHandling = JsonCommentHandling.Skip
	};

	/// <summary>
	/// Sets the defaults of a new save.
	/// </summary>
	public virtual void Clear() {
	}

	/// <summary>
	/// Every field back to its initial value, then the defaults of Clear.
	/// </summary>
	public void ClearComplete() {
		// The second argument allows a non-public parameterless constructor; the fresh instance
		// runs the field initializers, and their values are then assigned to this object.
		object fresh = Activator.CreateInstance(GetType(), true);
		foreach (FieldInfo field in Fields(GetType())) {
			field.SetValue(this, field.GetValue(fresh));
		}
		Clear();
	}

	/// <summary>
	/// The defaults, overwritten by what is stored under the key, if anything is.
	/// </summary>
	public void LoadPlayerPref(string key) {
		// Clear runs first, so a field it sets but the stored JSON lacks ends at its default
		// rather than at an earlier value.
		Clear();
		if (PlayerPrefs.HasKey(key)) {
			SetFromJSONString(PlayerPrefs.GetString(key));
		}
	}

	public void SavePlayerPref(string key) {
		PlayerPrefs.SetString(key, ToJSONString());
		PlayerPrefs.Save();
	}

	public string ToJSONString() {
		return ToNode(this).ToJsonString();
	}

	public void SetFromJSONString(string json) {
		// Malformed text makes Parse throw; a top-level array, plain value or null is not a
		// JsonObject and leaves every field unchanged.
		JsonObject obj = JsonNode.Parse(json, null, readOptions) as JsonObject;
		if (obj != null) {
			Fill(this, obj);
		}
	}

	static IEnumerable<FieldInfo> Fields(Type type) {
		foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public)) {
			// Readonly and NonSerialized fields are left out of both writing and reading.
			if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false)) {
				yield return field;
			}
		}
	}

	static JsonNode ToNode(object value) {
		if (value == null) {
			return null;
		}
		Type type = value.GetType();
		if (value is string || value is bool || type.IsPrimitive) {
			return JsonValue.Create(value);
		}
		if (type.IsEnum) {
			// Enums are written by name, so a stored value depends on the member names, not their
			// order.
			return JsonValue.Create(value.ToString());
		}
		IDictionary dict = value as IDictionary;
		if (dict != null) {
			JsonObject obj = new JsonObject();
			foreach (DictionaryEntry entry in dict) {
				obj[entry.Key.ToString()] = ToNode(entry.Value);
			}
			return obj;
		}
		IList list = value as IList;
		if (list != null) {
			JsonArray array = new JsonArray();
			foreach (object item in list) {
				array.Add(ToNode(item));
			}
			return array;
		}
		JsonObject fields = new JsonObject();
		foreach (FieldInfo field in Fields(type)) {
			fields[field.Name] = ToNode(field.GetValue(value));
		}
		return fields;
	}

	static void Fill(object target, JsonObject obj) {
		foreach (FieldInfo field in Fields(target.GetType())) {
			JsonNode node;
			// A key that is present with a null value still overwrites the field; FromNode turns
			// the null into the type's default.
			if (obj.TryGetPropertyValue(field.Name, out node)) {
				field.SetValue(target, FromNode(node, field.FieldType, field.GetValue(target)));
			}
		}
	}

	static object FromNode(JsonNode node, Type type, object existing) {
		if (node == null) {
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		if (type == typeof(string)) {
			// A non-string value keeps its JSON text, so 5 reads as "5".
			return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
		}
		if (type == typeof(bool)) {
			// Only a JSON true reads as true; the string "true" or the number 1 reads as false.
			return node.GetValueKind() == JsonValueKind.True;
		}
		if (type.IsEnum) {
			return node.GetValueKind() == JsonValueKind.String
				? Enum.Parse(type, node.GetValue<string>())
				: Enum.ToObject(type, node.GetValue<long>());
		}
		if (type.IsPrimitive) {
			// Numbers pass through double, so 2.7 read into an int field becomes 3.
			return Convert.ChangeType(node.GetValue<double>(), type);
		}
		if (type.IsArray) {
			JsonArray array = node.AsArray();
			Array result = Array.CreateInstance(type.GetElementType(), array.Count);
			for (int i = 0; i < array.Count; i++) {
				result.SetValue(FromNode(array[i], type.GetElementType(), null), i);
			}
			return result;
		}
		if (typeof(IDictionary).IsAssignableFrom(type)) {
			IDictionary dict = (IDictionary)Activator.CreateInstance(type);
			// JSON keys are strings, so only the value type is taken from the generic arguments.
			Type valueType = type.GetGenericArguments()[1];
			foreach (KeyValuePair<string, JsonNode> entry in node.AsObject()) {
				dict[entry.Key] = FromNode(entry.Value, valueType, null);
			}
			return dict;
		}
		if (typeof(IList).IsAssignableFrom(type)) {
			IList list = (IList)Activator.CreateInstance(type);
			Type itemType = type.GetGenericArguments()[0];
			foreach (JsonNode item in node.AsArray()) {
				list.Add(FromNode(item, itemType, null));
			}
			return list;
		}
		// A nested object that already exists is filled in place and keeps the fields the JSON
		// lacks; a new one is made only when the field is null.
		object target = existing ?? Activator.CreateInstance(type, true);
		Fill(target, node.AsObject());
		return target;
	}
}
