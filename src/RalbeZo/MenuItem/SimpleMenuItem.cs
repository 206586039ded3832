/*
 * Builds a plain menu row with a name, an optional arrow image and a separator, styled from a
 * style dictionary. SimpleMenuItemStyle declares the colour and sprite keys, which
 * ImageAndTextMenuItem also reads, while SimpleMenuItemData declares no keys. Init does all the
 * setup, including the separator. OnOpen and OnClose only wait a frame and are virtual so
 * subclasses can extend them. Select and Deselect toggle IsSelected and swap the Button colour
 * block between the highlight colour and white, also switching the node's map object mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/**
* Style:
  "SimpleMenuItem": {
    "SimpleMenuItem_highlight_color":"#FF00FFFF",//couleur de séléction
    "SimpleMenuItem_background_color": "#C4FFB2FF",//couleur de fond
    "SimpleMenuItem_text_color":"#FFFF00FF",//couleur du texte (titre),
    "SimpleMenuItem_menuItemArrow_color": "#A405FFFF",//couleur dela fleche à droite d'un item
    "SimpleMenuItem_separator_color":"#FFFF00FF",//couleur de séparation entre les menus items
    "SimpleMenuItem_menuItemArrow":"JeuSVG/Coche"
  },

*/
public class SimpleMenuItemStyle : InfosEnum
{
    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Style;
    }

    public override string GetRefClassName()
    {
        return "SimpleMenuItem";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.MenuItem;
    }

    public SimpleMenuItemStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    /// <summary>
    /// These keys are also read by ImageAndTextMenuItem for its background, highlight and separator
    /// colours.
    /// </summary>
    public static SimpleMenuItemStyle BackgroundColor = new SimpleMenuItemStyle("SimpleMenuItem_background_color", InfosType.Color, "Couleur de fond");
    public static SimpleMenuItemStyle HighlightColor = new SimpleMenuItemStyle("SimpleMenuItem_highlight_color", InfosType.Color, "Couleur de séléction");
    public static SimpleMenuItemStyle TextColor = new SimpleMenuItemStyle("SimpleMenuItem_text_color", InfosType.Color, "Couleur du texte");
    public static SimpleMenuItemStyle Arrow = new SimpleMenuItemStyle("SimpleMenuItem_menuItemArrow", InfosType.Image, "Flèche du menu");
    public static SimpleMenuItemStyle ArrowColor = new SimpleMenuItemStyle("SimpleMenuItem_menuItemArrow_color", InfosType.Color, "Couleur de la flèche du menu");
    public static SimpleMenuItemStyle SeparatorColor = new SimpleMenuItemStyle("SimpleMenuItem_separator_color", InfosType.Color, "Couleur de séparation");

}

/// <summary>
/// Declares no data keys of its own; it serves as the data type argument of the IMenu interface.
/// </summary>
public class SimpleMenuItemData : InfosEnum
{
    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Data;
    }
    public override string GetRefClassName()
    {
        return "SimpleMenuItem";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.MenuItem;
    }

    public SimpleMenuItemData(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
}

public class SimpleMenuItem : MonoBehaviour, IMenu<SimpleMenuItemStyle, SimpleMenuItemData>
{
    protected Image mBackground;
    protected Text mNameTxt;
    protected Image mArrow;
    protected GameObject separator;
    protected Style currentStyle;
    public DataNode CurrentData { get; set; }

    public string Url { get; set; }
    public RectTransform RectTr { get; set; }

    public bool IsPopup
    {
        get
        {
            return false;
        }
    }

    public bool IsSelected
    {
        get; set;
    }

    /// <summary>
    /// Virtual so a subclass can extend setup; it expects an ItemName child, plus Image and Button
    /// components on the object itself.
    /// </summary>
    public virtual void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        CurrentData = pData;
        currentStyle = pStyle;

        RectTr = GetComponent<RectTransform>();

        mNameTxt = transform.Find("ItemName").GetComponent<Text>();
        // The arrow is optional; without an Image child, mArrow stays unset and the arrow sprite
        // and colour keys are skipped.
        if (transform.Find("Image") != null)
        {
            mArrow = transform.Find("Image").GetComponent<Image>();
        }
        mBackground = GetComponent<Image>();

        Url = pData.Url;
        mNameTxt.text = pData.Name;
        mBackground.color = pStyle.GetColor(SimpleMenuItemStyle.BackgroundColor);
        Color colorH = pStyle.GetColor(SimpleMenuItemStyle.HighlightColor);
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = Color.white;
        cb.pressedColor = Color.white;
        cb.selectedColor = Color.white;
        GetComponent<Button>().colors = cb;

        // Text colour comes directly from TextColor, not from a named text style as in
        // ImageAndTextMenuItem.
        mNameTxt.color = pStyle.GetColor(SimpleMenuItemStyle.TextColor);

        if (mArrow != null)
        {
            mArrow.sprite = pStyle.GetSprite(SimpleMenuItemStyle.Arrow);
            mArrow.color = pStyle.GetColor(SimpleMenuItemStyle.ArrowColor);
        }

        CreateSeparator();
    }

    /// <summary>
    /// Creates the separator only once, so a second Init just recolours it. Its position is zeroed
    /// only at creation, and its size stays as in the prefab.
    /// </summary>
    protected void CreateSeparator()
    {
        if (separator == null)
        {
            var go = GameObject.Instantiate(Resources.Load<GameObject>("Separator"));
            go.transform.SetParent(transform);
            separator = go;
            separator.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
        }

        separator.GetComponent<Image>().color = currentStyle.GetColor(SimpleMenuItemStyle.SeparatorColor);
    }

    /**
    * Evenement permettant la sélection de l'élèment
    */
    public virtual void Select(DataNode pNode)
    {
        // Returns early when already selected, so colours and map mode are set once per selection.
        if (IsSelected)
        {
            return;
        }
        IsSelected = true;
        Color colorH = new Color(204F / 255F, 204F / 255F, 204F / 255F);//lightgray
        // All four button states get the highlight colour, so the selection shows regardless of
        // hover or press.
        colorH = currentStyle.GetColor(SimpleMenuItemStyle.HighlightColor);
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = colorH;
        cb.highlightedColor = colorH;
        cb.pressedColor = colorH;
        cb.selectedColor = colorH;
        GetComponent<Button>().colors = cb;
        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(1);
        }
    }

    /**
    * Evenement permettant de déselectionner.
    */
    public virtual void Deselect(DataNode pNode)
    {
        // Returns early unless selected, then restores white in every state and sets the map
        // object back to mode 0.
        if (!IsSelected)
        {
            return;
        }
        IsSelected = false;
        ColorBlock cb = GetComponent<Button>().colors;
        cb.normalColor = Color.white;
        cb.highlightedColor = Color.white;
        cb.pressedColor = Color.white;
        cb.selectedColor = Color.white;
        GetComponent<Button>().colors = cb;
        if (CurrentData.MapObject != null)
        {
            CurrentData.MapObject.SetMode(0);
        }
    }
    /// <summary>
    /// No layout is done here; the single frame wait still gives callers and overrides a coroutine
    /// to run.
    /// </summary>
    public virtual IEnumerator OnOpen()
    {
        yield return null;
    }
    public virtual IEnumerator OnClose()
    {
        yield return null;
    }
}
