// Stand-in for NGUI's Localization: a plain table (Resources/Localization.csv: a KEY column, then a
// column per language) and the chosen language, kept in PlayerPrefs under "Language".
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	/// <summary>True once a language has been chosen, on this run or an earlier one.</summary>
	public static bool localizationHasBeenSet;

	static string[] languages;
	static Dictionary<string, string[]> table;
	static string current;
	static int column = -1;

	static Localization()
	{
		Engine.Resetting += Unload;
		Unload();
	}

	static void Unload()
	{
		table = null;
		current = null;
		column = -1;
		localizationHasBeenSet = PlayerPrefs.HasKey("Language");
	}

	static void Load()
	{
		if (table != null) return;
		table = new Dictionary<string, string[]>();
		languages = new string[0];
		TextAsset asset = Resources.Load("Localization") as TextAsset;
		if (asset == null) return;
		List<string[]> rows = ParseCsv(asset.text);
		if (rows.Count == 0) return;
		languages = rows[0];
		for (int i = 1; i < rows.Count; i++)
			if (rows[i].Length > 0 && rows[i][0].Length > 0) table[rows[i][0]] = rows[i];
	}

	public static string language
	{
		get
		{
			if (current == null) current = PlayerPrefs.GetString("Language", "English");
			return current;
		}
		// This setter only stores the language and finds its column; NGUI's setter also notifies
		// localized widgets to refresh their text, which this stub never does.
		set
		{
			Load();
			current = value;
			column = System.Array.IndexOf(languages, value);
			localizationHasBeenSet = true;
			PlayerPrefs.SetString("Language", value);
		}
	}

	public static bool Exists(string key) { Load(); return table.ContainsKey(key); }

	/// <summary>The key's text in the chosen language; the key itself where there is none.</summary>
	public static string Get(string key)
	{
		Load();
		if (column < 0) column = System.Array.IndexOf(languages, language);
		string[] row;
		if (table.TryGetValue(key, out row))
		{
			if (column > 0 && column < row.Length && row[column].Length > 0) return row[column];
			if (row.Length > 1 && row[1].Length > 0) return row[1];
		}
		return key;
	}

	static List<string[]> ParseCsv(string text)
	{
		List<string[]> rows = new List<string[]>();
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else if (c == '"') quoted = false;
				else field.Append(c);
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				fields.Add(field.ToString()); field.Clear();
				rows.Add(fields.ToArray()); fields.Clear();
			}
			else field.Append(c);
		}
		if (field.Length > 0 || fields.Count > 0) { fields.Add(field.ToString()); rows.Add(fields.ToArray()); }
		for (int r = 0; r < rows.Count; r++)
			for (int f = 0; f < rows[r].Length; f++) rows[r][f] = rows[r][f].Replace("\\n", "\n");
		return rows;
	}
}
