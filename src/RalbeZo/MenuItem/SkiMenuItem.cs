/*
 * Defines the style and data keys of a ski-slope menu item and the component that uses them. Init
 * runs the base setup, then applies the background and icon sprites and tints from the current
 * style. Only when an OpenCloseModule is registered does it also show a status image on the
 * OpenClose child. The content's id field is the key looked up in that module to decide whether
 * the image shows and whether it is green or red.
 */
using UnityEngine;
using UnityEngine.UI;


/**
* Style:
     "SkiMenuItem": {
        "SkiMenuItem_highlight_color":"#FF00FFFF",//couleur de séléction
        "SkiMenuItem_background_color": "#C4FFB2FF",//couleur de fond
        "SkiMenuItem_text_color":"#FFFF00FF",//couleur du texte (titre),
        "SkiMenuItem_icon":"JeuSVG/Pente/Pente11"//icone,
        "SkiMenuItem_iconColor":"Color_1",//référence au style Color_1
        "SkiMenuItem_altBackground":"RandoS/bg1",//image de fond de l'icone
        "SkiMenuItem_altColor":"#FFFFFFFF",//couleur de l'image de fond
        "SkiMenuItem_openCloseImage":"SkiS/iconOpenCloseTrack"//Image permettant d'afficher l'ouverture/fermeture de piste
      },

*/

public class SkiMenuItemStyle : SimpleMenuItemStyle
{
    public override string GetRefClassName()
    {
        return "SkiMenuItem";
    }
    public SkiMenuItemStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    /// <summary>
    /// Style keys read by SkiMenuItem.Init; OpenCloseImage is only used when an OpenCloseModule is
    /// available.
    /// </summary>
    public static SkiMenuItemStyle altBackground = new SkiMenuItemStyle("SkiMenuItem_altBackground", InfosType.Image, "Image de fond de l'icone");
    public static SkiMenuItemStyle altColor = new SkiMenuItemStyle("SkiMenuItem_altColor", InfosType.Color, "Couleur de l'image de fond de l'icone");
    public static SkiMenuItemStyle Icon = new SkiMenuItemStyle("SkiMenuItem_icon", InfosType.Image, "Icone à afficher");
    public static SkiMenuItemStyle Icon_Color = new SkiMenuItemStyle("SkiMenuItem_iconColor", InfosType.Color, "Couleur appliquer à l'icone, pour conserver les couleurs, mettre du blanc");
    public static SkiMenuItemStyle OpenCloseImage = new SkiMenuItemStyle("SkiMenuItem_openCloseImage", InfosType.Image, "Image utilisé pour afficher l'ouverture/fermeture de piste");
}

public class SkiMenuItemData : SimpleMenuItemData
{
    public override string GetRefClassName()
    {
        return "SkiMenuItem";
    }

    public SkiMenuItemData(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }

    //sert a identifier le champs de donnée en relation avec l'ouverture/fermeture d'une piste
    public static SkiMenuItemData OpenCloseId = new SkiMenuItemData("id", InfosType.String, "Identifiant de l'objet dans le flux de disponiblité");
}


public class SkiMenuItem : SimpleMenuItem, IMenu<SkiMenuItemStyle, SkiMenuItemData>
{
    Image mIcon;
    Image mAltBackground;
    public override void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        base.Init(pData, pParent, pStyle);

        mIcon = transform.Find("Icon").GetComponent<Image>();
        mAltBackground = transform.Find("Background").GetComponent<Image>();

        // The background and the icon both take their sprite and tint from the current style
        // rather than from the data.
        mAltBackground.sprite = currentStyle.GetSprite(SkiMenuItemStyle.altBackground);
        mAltBackground.color = currentStyle.GetColor(SkiMenuItemStyle.altColor);

        mIcon.sprite = currentStyle.GetSprite(SkiMenuItemStyle.Icon);
        mIcon.color = currentStyle.GetColor(SkiMenuItemStyle.Icon_Color);

        OpenCloseModule openCloseModule;
        // Without an OpenCloseModule the OpenClose child is left untouched, so its status image is
        // never configured.
        if (BaseApplication.GetModule<OpenCloseModule>(out openCloseModule))
        {
            Image img = transform.Find("OpenClose").GetComponent<Image>();
            img.sprite = pStyle.GetSprite(SkiMenuItemStyle.OpenCloseImage);
            bool open;
            // The image is shown only when the module has information for this content id; open
            // then decides which colour it gets.
            img.gameObject.SetActive(openCloseModule.GetInfoIfExists(pData.ContentNode[SkiMenuItemData.OpenCloseId.Value].Value, out open));
            // Open slopes tint the image green and anything else tints it red; when no information
            // exists, the colour is still set but the image stays hidden.
            if (open)
            {
                img.color = Color.green;
            }
            else
            {
                img.color = Color.red;
            }
        }


    }


}
