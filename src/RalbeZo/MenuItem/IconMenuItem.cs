/*
 * Sets up a menu item that, after the base setup, shows on its child named Icon the sprite and
 * tint read from its style.
 */
using UnityEngine;
using UnityEngine.UI;


/**
* Template:
    "IconMenuItem": {
      "IconMenuItem_icon": "JeuSVG/Pente/Pente11",
    }
*/
public class IconMenuItem : SimpleMenuItem, IMenu<IconMenuItemStyle, IconMenuItemData>
{
    Image mIcon;

    public override void Init(DataNode pData, Transform pParent, Style pStyle)
    {
        base.Init(pData, pParent, pStyle);
        mIcon = transform.Find("Icon").GetComponent<Image>();
        mIcon.sprite = currentStyle.GetSprite(IconMenuItemStyle.Icon);
        mIcon.color = currentStyle.GetColor(IconMenuItemStyle.Icon_Color);
    }

}
