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

	/// <summary>
	/// Key last found in each Text, and the text put there, so a later call translates it again.
	/// </summary>
	static Dictionary<Text, string> textKeys = new Dictionary<Text, string>();
	static Dictionary<Text, string> textValues = new Dictionary<Text, string>();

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
		return text != null && dictionary.ContainsKey(text.Trim());
	}

	public static void translateCurrentScene()
	{
		if (dictionary == null) init();

		// Texts destroyed since the last call are forgotten.
		List<Text> gone = new List<Text>();
		foreach (Text remembered in textKeys.Keys)
		{
			if (remembered == null) gone.Add(remembered);
		}
		for (int i = 0; i < gone.Count; i++)
		{
			textKeys.Remove(gone[i]);
			textValues.Remove(gone[i]);
		}

		Text[] texts = UnityEngine.Object.FindObjectsOfType<Text>();
		for (int i = 0; i < texts.Length; i++)
		{
			Text text = texts[i];
			string current = text.text;
			string key;

			if (isKey(current))
			{
				key = current.Trim();
			}
			else if (textKeys.TryGetValue(text, out key) && current == textValues[text])
			{
				// Still shows what the last call put there: translated again from its key.
			}
			else
			{
				continue;
			}

			string translated = lookupInDictionary(key);
			textKeys[text] = key;
			textValues[text] = translated;
			text.text = translated;
		}
	}
}
