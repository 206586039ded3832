/*
 * Looks up interface texts by key in the JSON file of the first configured language. Each file is
 * parsed once and cached by its path. A missing file caches an empty object, and a missing key
 * returns the key itself.
 */
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Texts of the interface in the current language, read from StreamingAssets/lang/&lt;language&gt;.json.
/// </summary>
public static class LanguageManager
{
    private static Dictionary<string, JSONNode> mTexts = new Dictionary<string, JSONNode>();

    public static string CurrentLanguage
    {
        get { return ConfigurationManager.GetLanguages()[0]; }
    }

    public static string GetValue(string pKey)
    {
        // The language is read on each call, so changing it switches to the new file on the next
        // lookup.
        string lPath = Path.Combine(Application.streamingAssetsPath, "lang", CurrentLanguage + ".json");
        if (!mTexts.ContainsKey(lPath))
        {
            mTexts[lPath] = File.Exists(lPath) ? JSON.Parse(File.ReadAllText(lPath)) : new JSONObject();
        }
        JSONNode lValue = mTexts[lPath][pKey];
        return lValue != null ? lValue.Value : pKey;
    }
}
