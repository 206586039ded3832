/*
 * Defines the style keys and data keys of a hike menu item and the component that uses them. Init
 * first runs the base setup, then fills the InfoTxt label with a content value or a track
 * distance, or hides it, and finally styles the Background image. The style's override key chooses
 * which content field feeds the label. The data's color field names another style from which the
 * background tint is borrowed.
 */
using UnityEngine;
using UnityEngine.UI;


/**
* Style:
     "RandoMenuItem": {
        "RandoMenuItem_highlight_color":"#FF00FFFF",//couleur de séléction
        "RandoMenuItem_background_color": "#C4FFB2FF",//couleur de fond
        "RandoMenuItem_text_color":"#FFFF00FF",//couleur du texte (titre),
        "RandoMenuItem_altBackground":"RandoS/bg1",//image de fond de la durée
        "RandoMenuItem_altColor":"#FFFFFFFF"//référence au style dans lequel on recupére la couleur
        "RandoMenuItem_overrideKey":"time" //par défaut on utilise la clé duration du flux, cela permet de surcharger cette clé pour récupérer une des valeur de content par exemple.
      },

  Data:
  {
    "rando": [
        {
          "id":0,
          "index":"character_note.json",
          "name": "rando_1",
          "url": "character_note.json",
          "backUrl": "home",
          "content":{"duration":"00:40:00"},
          "mapObject":"mapobjet_id",
          "color":"Color_1"
        },

        ]
      }
*/

public class RandoMenuItemStyle : SimpleMenuItemStyle
{
    public override string GetRefClassName()
    {
        return "RandoMenuItem";
    }
    public RandoMenuItemStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    /// <summary>
    /// Style keys read by RandoMenuItem.Init; when overridekey is set, it replaces duration as the
    /// content field shown in the label.
    /// </summary>
    public static RandoMenuItemStyle altBackground = new RandoMenuItemStyle("RandoMenuItem_altBackground", InfosType.Image, "Image de fond de la durée");
    public static RandoMenuItemStyle altColor = new RandoMenuItemStyle("RandoMenuItem_altColor", InfosType.Color, "Référence au style dans lequel on récupére la couleur");
    public static RandoMenuItemStyle overridekey = new RandoMenuItemStyle("RandoMenuItem_overrideKey", InfosType.String, "Par défaut on récupère la clé 'duration' du flux, si ce champ est spécifié on recherche cette clé dans content.");
}

public class RandoMenuItemData : SimpleMenuItemData
{
    public override string GetRefClassName()
    {
        return "RandoMenuItem";
    }

    public RandoMenuItemData(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    /// <summary>
    /// Color holds the name of a style, looked up with Style.GetStyle, whose altColor tints the
    /// background.
    /// </summary>
    public static RandoMenuItemData Color = new RandoMenuItemData("color", InfosType.String, "Référence au style dans lequel on récupére la couleur");
    public static RandoMenuItemData Duration = new RandoMenuItemData("duration", InfosType.String, "Duree sous forme de chaine de caractère (2h30,30min,1 jour,...), correspond au champ affiché sur le menu item, si le champ overrid-key du style est défini, on utilisera cette valeur comme clé.");
}


public class RandoMenuItem : SimpleMenuItem, IMenu<RandoMenuItemStyle, RandoMenuItemData>
{
    Text mInfoTxt;
    Image mAltBackground;
    public override void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        base.Init(pData, pParent, pStyle);

        mInfoTxt = transform.Find("InfoTxt").GetComponent<Text>();
        mAltBackground = transform.Find("Background").GetComponent<Image>();

        // An empty or missing override key falls back to duration, but only when content has a
        // non-empty duration; for example, content {"duration":"00:40:00"} with no override gives
        // the key duration.
        string overrideKey = currentStyle.GetString(RandoMenuItemStyle.overridekey);
        if (string.IsNullOrEmpty(overrideKey) && pData.ContentNode[RandoMenuItemData.Duration.Value] != null && !string.IsNullOrEmpty((string)(pData.ContentNode[RandoMenuItemData.Duration.Value])))
        {
            overrideKey = RandoMenuItemData.Duration.Value;
        }
        // The label shows the trimmed value under the chosen key when that value is non-empty;
        // with override key time and content {"time":" 2h30 "} the label reads 2h30.
        if (pData.ContentNode[overrideKey] != null && !string.IsNullOrEmpty(pData.ContentNode[overrideKey].Value))
        {
            mInfoTxt.text = pData.ContentNode[overrideKey].Value.Trim();
            mInfoTxt.gameObject.SetActive(true);
        }
        else if (pData.MapObject != null && pData.MapObject is Track)
        {
            // With no usable text value, a Track map object shows its distance with no decimals
            // followed by the literal text km, so a distance of 12.6 reads 13 km.
            mInfoTxt.text = (pData.MapObject as Track).Distance.ToString("0 km");
            mInfoTxt.gameObject.SetActive(true);
        }
        else
        {
            mInfoTxt.gameObject.SetActive(false);
        }

        mAltBackground.sprite = pStyle.GetSprite(RandoMenuItemStyle.altBackground);
        // If the content's color names an existing style, that style's altColor tints the
        // background; otherwise the item's own style supplies the tint.
        if (pData.ContentNode[RandoMenuItemData.Color.Value] != null && Style.GetStyle(pData.ContentNode[RandoMenuItemData.Color.Value].Value) != null)
        {
            mAltBackground.color = Style.GetStyle(pData.ContentNode[RandoMenuItemData.Color.Value].Value).GetColor(RandoMenuItemStyle.altColor);
        }
        else
        {
            mAltBackground.color = currentStyle.GetColor(RandoMenuItemStyle.altColor);
        }
    }
}
