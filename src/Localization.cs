using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Texts by key, read from Resources/Localization/&lt;language&gt; (one "key=text" line each; "\n" in a
/// text is a line break). A key without text comes back as the key itself.
/// </summary>
public static class Localization
{
	const string FOLDER = "Localization/";
	const SystemLanguage FALLBACK_LANGUAGE = SystemLanguage.English;

	static Dictionary<string, string> dictionary = null;
	static string loadedLanguage = null;

	public static void init()
	{
		SystemLanguage language = Application.systemLanguage;
		if (dictionary != null && loadedLanguage == language.ToString())
		{
			return;
		}

		TextAsset asset = Resources.Load<TextAsset>(FOLDER + language.ToString());
		if (asset == null)
		{
			Debug.Log("Localization: no dictionary for " + language + ", using " + FALLBACK_LANGUAGE);
			asset = Resources.Load<TextAsset>(FOLDER + FALLBACK_LANGUAGE.ToString());
		}

		dictionary = new Dictionary<string, string>();
		loadedLanguage = language.ToString();
		if (asset == null)
		{
			Debug.LogWarning("Localization: no dictionary for " + FALLBACK_LANGUAGE);
			return;
		}
		parse(asset.text, dictionary);
	}

	static void parse(string data, Dictionary<string, string> into)
	{
		string[] lines = data.Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i].TrimEnd('\r');
			if (i == 0) line = line.TrimStart('\uFEFF');
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;

			int separator = line.IndexOf('=');
			if (separator < 0) continue;

			string key = line.Substring(0, separator).Trim();
			string text = line.Substring(separator + 1).Replace("\\n", "\n");
			into[key] = text;
		}
	}

	public static string lookupInDictionary(string key)
	{
		if (dictionary == null) init();
		if (key == null) return null;

		string text;
		if (dictionary.TryGetValue(key, out text)) return text;
		return key;
	}

	/// <summary>
	/// The text for a key a component holds; any text that is not a key stays as it is.
	/// </summary>
	public static string translate(string text)
	{
		if (text == null) return null;
		return isKey(text) ? lookupInDictionary(text.Trim()) : text;
	}

	static bool isKey(string text)
	{
		if (dictionary == null) init();
		return text != null && text.Trim().Length > 0 && dictionary.ContainsKey(text.Trim());
	}

	public static void translateCurrentScene()
	{
		if (dictionary == null) init();

		Text[] texts = UnityEngine.Object.FindObjectsOfType<Text>();
		for (int i = 0; i < texts.Length; i++)
		{
			texts[i].text = translate(texts[i].text);
		}
	}
}
