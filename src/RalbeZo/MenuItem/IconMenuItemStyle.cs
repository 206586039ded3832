/// <summary>
/// Style and data keys for menu items with an icon: both classes give "IconMenuItem" as their
/// reference class name, and the two static style keys name the icon image and its colour.
/// </summary>
public class IconMenuItemStyle : SimpleMenuItemStyle
{
    public override string GetRefClassName()
    {
        return "IconMenuItem";
    }
    public IconMenuItemStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
    public static IconMenuItemStyle Icon = new IconMenuItemStyle("IconMenuItem_icon", InfosType.Image, "Icone à afficher");
    public static IconMenuItemStyle Icon_Color = new IconMenuItemStyle("IconMenuItem_iconColor", InfosType.Color, "Couleur appliquée à l'icone, pour conserver les couleurs, mettre du blanc");
}

public class IconMenuItemData : SimpleMenuItemData
{
    public override string GetRefClassName()
    {
        return "IconMenuItem";
    }

    public IconMenuItemData(string name, InfosType type, string desc) : base(name, type, desc)
    {

    }
}
