/*
 * Loads the theme's style sets from a JSON file into a name-to-style table that is built on first
 * use or on Reset. It turns one set's values into colours, numbers, vectors, sprites and textures
 * for interface components. Getters fall back to white, 0, zero vectors, null or an empty string
 * when a key is absent. The Apply methods set only the component properties whose keys are
 * present.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A named set of style values (key -> value) read from the theme's styles file,
/// StreamingAssets/styles/&lt;theme&gt;.json: { "StyleName": { "key": value, ... }, ... }.
/// </summary>
public class Style
{
    private static Dictionary<string, Style> mAllStyles;

    private JSONNode mValues;

    private Style(JSONNode pValues)
    {
        mValues = pValues;
    }

    #region Static access

    private static Dictionary<string, Style> AllStyles
    {
        get
        {
            if (mAllStyles == null)
            {
                // Loading happens on first access only; a failed load still leaves a non-null
                // empty table, so it is not retried here.
                Reset("");
            }
            return mAllStyles;
        }
    }

    /// <summary>
    /// Reloads the styles from that file, or from the theme's file when the path is empty.
    /// </summary>
    public static void Reset(string pPath)
    {
        if (string.IsNullOrEmpty(pPath))
        {
            pPath = Path.Combine(Application.streamingAssetsPath, "styles", ConfigurationManager.GetTheme() + ".json");
        }

        // The table is replaced before the file check, so styles from a previous load are dropped
        // even when the new file is missing.
        mAllStyles = new Dictionary<string, Style>();
        if (!File.Exists(pPath))
        {
            Debug.LogError("No styles file : " + pPath);
            return;
        }

        JSONNode lRoot = JSON.Parse(File.ReadAllText(pPath));
        foreach (string lName in lRoot.Keys)
        {
            mAllStyles[lName] = new Style(lRoot[lName]);
        }
    }

    public static Style GetStyle(string pName)
    {
        Style lStyle;
        if (pName != null && AllStyles.TryGetValue(pName, out lStyle))
        {
            return lStyle;
        }
        return null;
    }

    /// <summary>
    /// A string node names a style, an object node is a style of its own.
    /// </summary>
    public static Style CreateStyle(JSONNode pNode, DataNode pDataNode, string pPrefix)
    {
        if (pNode == null)
        {
            return null;
        }
        // A non-object node such as the string "Title" is looked up by name; an object node
        // becomes an unnamed style that is not added to the table.
        if (pNode.AsObject == null)
        {
            return GetStyle(pNode.Value);
        }
        return new Style(pNode);
    }

    public static List<Style> GetAllStyles()
    {
        // Returns a copy, so callers may change the list without touching the table.
        return new List<Style>(AllStyles.Values);
    }

    #endregion

    #region Values

    public bool InfoExist(string pKey)
    {
        return mValues[pKey] != null;
    }

    public bool InfoExist(InfosEnum pKey)
    {
        return InfoExist(pKey.Value);
    }

    /// <summary>
    /// A key with an empty string value counts as present for InfoExist but not here.
    /// </summary>
    public bool InfoExistAndNotNullOrEmpty(InfosEnum pKey)
    {
        return !string.IsNullOrEmpty(GetString(pKey));
    }

    public string GetString(InfosEnum pKey)
    {
        JSONNode lValue = mValues[pKey.Value];
        // An absent key reads as an empty string, never null, which the parsers below rely on.
        return lValue != null ? lValue.Value : "";
    }

    public List<string> GetAllValues()
    {
        List<string> lValues = new List<string>();
        foreach (string lKey in mValues.Keys)
        {
            JSONNode lValue = mValues[lKey];
            if (lValue.AsArray != null)
            {
                for (int i = 0; i < lValue.Count; i++)
                {
                    lValues.Add(lValue[i].Value);
                }
            }
            else
            {
                lValues.Add(lValue.Value);
            }
        }
        return lValues;
    }

    /// <summary>
    /// "#RRGGBB" or "#RRGGBBAA". White when absent.
    /// </summary>
    public Color GetColor(InfosEnum pKey)
    {
        string lValue = GetString(pKey);
        uint lRgba;
        // Absent values, values without "#", non-hex values and values with more than eight hex
        // digits all fall back to white.
        if (!lValue.StartsWith("#") || !uint.TryParse(lValue.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out lRgba))
        {
            return Color.white;
        }
        // Six digits get an opaque alpha byte appended: "#FF8000" parses to 0xFF8000, becomes
        // 0xFF8000FF and gives red 255, green 128, blue 0, alpha 255. Eight digits are used as
        // they are.
        if (lValue.Length == 7)
        {
            lRgba = (lRgba << 8) | 0xFF;
        }
        return new Color32((byte)(lRgba >> 24), (byte)(lRgba >> 16), (byte)(lRgba >> 8), (byte)lRgba);
    }

    public float GetFloat(InfosEnum pKey)
    {
        return ParseFloat(GetString(pKey));
    }

    public int GetInteger(InfosEnum pKey)
    {
        // Mathf.RoundToInt sends halves to the even integer, so "2.5" gives 2 and "3.5" gives 4.
        return Mathf.RoundToInt(GetFloat(pKey));
    }

    public Vector2 GetVec2(InfosEnum pKey)
    {
        return GetVec4(pKey);
    }

    public Vector3 GetVec3(InfosEnum pKey)
    {
        return GetVec4(pKey);
    }

    /// <summary>
    /// "[x, y, z, w]" as a string or as an array; missing components are 0.
    /// </summary>
    public Vector4 GetVec4(InfosEnum pKey)
    {
        Vector4 lResult = Vector4.zero;
        JSONNode lValue = mValues[pKey.Value];
        if (lValue == null)
        {
            return lResult;
        }

        // A string is stripped of brackets and spaces, then split on commas: "[1, 2]" gives "1"
        // and " 2", read as (1, 2, 0, 0). An array node is read item by item.
        string[] lParts = lValue.AsArray != null ? null : lValue.Value.Trim('[', ']', ' ').Split(',');
        int lCount = lParts != null ? lParts.Length : lValue.Count;
        for (int i = 0; i < lCount && i < 4; i++)
        {
            lResult[i] = lParts != null ? ParseFloat(lParts[i]) : lValue[i].AsFloat;
        }
        return lResult;
    }

    /// <summary>
    /// An image: a media downloaded by MediaManager (id or URL), else a Resources path.
    /// </summary>
    public Sprite GetSprite(InfosEnum pKey)
    {
        return LoadSprite(GetString(pKey));
    }

    public Sprite[] GetSpriteArray(InfosEnum pKey)
    {
        JSONNode lValue = mValues[pKey.Value];
        if (lValue == null)
        {
            return null;
        }
        if (lValue.AsArray == null)
        {
            // A single value gives a one-item array; items that load nothing stay null.
            return new Sprite[] { LoadSprite(lValue.Value) };
        }

        Sprite[] lSprites = new Sprite[lValue.Count];
        for (int i = 0; i < lSprites.Length; i++)
        {
            lSprites[i] = LoadSprite(lValue[i].Value);
        }
        return lSprites;
    }

    public Texture2D GetTexture2D(InfosEnum pKey, FilterMode pFilter, TextureWrapMode pWrap)
    {
        string lValue = GetString(pKey);
        if (string.IsNullOrEmpty(lValue))
        {
            return null;
        }
        // The filter and wrap modes reach only MediaManager; the Resources fallback loads the same
        // string as a path.
        Texture2D lTexture = MediaManager.GetInstance().GetTexture(lValue, pFilter, pWrap);
        if (lTexture == null)
        {
            lTexture = Resources.Load<Texture2D>(lValue);
        }
        return lTexture;
    }

    private static Sprite LoadSprite(string pValue)
    {
        if (string.IsNullOrEmpty(pValue))
        {
            return null;
        }
        // MediaManager is asked first, so a downloaded media wins over a Resources asset with the
        // same name.
        Sprite lSprite = MediaManager.GetInstance().GetSprite(pValue);
        if (lSprite == null)
        {
            lSprite = Resources.Load<Sprite>(pValue);
        }
        return lSprite;
    }

    private static float ParseFloat(string pValue)
    {
        float lResult;
        // Invariant culture makes "1.5" parse the same on every device locale; a failed parse
        // leaves 0.
        float.TryParse(pValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lResult);
        return lResult;
    }

    #endregion

    #region Apply

    /// <summary>
    /// Applies the Text_Style keys of this style on a text.
    /// </summary>
    public void ApplyOnText(Text pText, bool pForce)
    {
        // Each property is set only when its key is present, so an absent key keeps the text's
        // current setting.
        if (InfoExist(Text_Style.TextColor))
        {
            pText.color = GetColor(Text_Style.TextColor);
        }
        if (InfoExist(Text_Style.FontSize))
        {
            pText.fontSize = GetInteger(Text_Style.FontSize);
        }
        if (InfoExist(Text_Style.Font))
        {
            pText.font = MediaManager.GetInstance().GetFont(GetString(Text_Style.Font));
        }
        if (InfoExist(Text_Style.FontStyle))
        {
            string lStyle = GetString(Text_Style.FontStyle);
            // Matching is by substring and case-sensitive: "bold italic" gives BoldAndItalic,
            // while "Bold" gives Normal.
            pText.fontStyle = lStyle.Contains("bold") ? (lStyle.Contains("italic") ? FontStyle.BoldAndItalic : FontStyle.Bold) : (lStyle.Contains("italic") ? FontStyle.Italic : FontStyle.Normal);
        }
        if (InfoExist(Text_Style.HorizontalAlign) || InfoExist(Text_Style.VerticalAlign))
        {
            // When only one alignment key is present, the other reads as empty and lands in the
            // middle row or the centre column.
            pText.alignment = GetAlignment(GetString(Text_Style.VerticalAlign), GetString(Text_Style.HorizontalAlign));
        }
        if (InfoExist(Text_Style.Overflow))
        {
            // Any value other than "true", in any case, wraps horizontally and truncates
            // vertically.
            bool lOverflow = GetString(Text_Style.Overflow).ToLower() == "true";
            pText.horizontalOverflow = lOverflow ? HorizontalWrapMode.Overflow : HorizontalWrapMode.Wrap;
            pText.verticalOverflow = lOverflow ? VerticalWrapMode.Overflow : VerticalWrapMode.Truncate;
        }
        if (InfoExist(Text_Style.AutoSize))
        {
            pText.resizeTextForBestFit = GetString(Text_Style.AutoSize).ToLower() == "true";
        }
        if (InfoExist(Text_Style.Case) && pText.text != null)
        {
            // Only "upper" upper-cases; any other Case value lower-cases the current text, which
            // rewrites its content.
            pText.text = GetString(Text_Style.Case) == "upper" ? pText.text.ToUpper() : pText.text.ToLower();
        }
    }

    /// <summary>
    /// Applies the Text_Style keys on the object's text and the ImageContent_Style keys on its image.
    /// </summary>
    public void Apply(GameObject pObject, bool force)
    {
        Text lText = pObject.GetComponent<Text>();
        if (lText != null)
        {
            ApplyOnText(lText, force);
        }

        TextMeshProUGUI lTmp = pObject.GetComponent<TextMeshProUGUI>();
        if (lTmp != null)
        {
            if (InfoExist(Text_Style.TextColor))
            {
                lTmp.color = GetColor(Text_Style.TextColor);
            }
            if (InfoExist(Text_Style.FontSize))
            {
                lTmp.fontSize = GetInteger(Text_Style.FontSize);
            }
        }

        Image lImage = pObject.GetComponent<Image>();
        if (lImage != null)
        {
            if (InfoExist(ImageContent_Style.blendColor))
            {
                lImage.color = GetColor(ImageContent_Style.blendColor);
            }
            if (InfoExist(ImageContent_Style.image))
            {
                // An empty or unloadable image value sets a null sprite, which clears the current
                // one.
                lImage.sprite = GetSprite(ImageContent_Style.image);
            }
        }
    }

    private static TextAnchor GetAlignment(string pVertical, string pHorizontal)
    {
        int lRow = pVertical == "top" ? 0 : (pVertical == "bottom" ? 2 : 1);
        int lColumn = pHorizontal == "left" || pHorizontal == "justify" || pHorizontal == "flush" ? 0 : (pHorizontal == "right" ? 2 : 1);
        // TextAnchor runs from UpperLeft to LowerRight in rows of three, so bottom and right give
        // 2 * 3 + 2 = 8, which is LowerRight. Justify and flush fall in the left column.
        return (TextAnchor)(lRow * 3 + lColumn);
    }

    #endregion
}
