/*
 * Declares the configuration keys of the dynamic screen module. DynamicScreenModuleStyle holds its
 * look: the view and icon paddings, the icon frames and the delay between them.
 * DynamicScreenModuleData holds its content: the media list and a display time for each media.
 * Both classes report the same referenced class name and the Module menu type. They differ only in
 * enumeration type, Style or Data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class DynamicScreenModuleStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "DynamicScreenModule"; }
    public override MenuType GetMenuType() { return MenuType.Module; }

    public static DynamicScreenModuleStyle ViewPadding = new DynamicScreenModuleStyle("DynamicScreenModule_PaddingView", InfosType.Vector4, "Bordures (left, top, right, bottom) de la zone de vue");
    public static DynamicScreenModuleStyle IconPadding = new DynamicScreenModuleStyle("DynamicScreenModule_PaddingIcon", InfosType.Vector4, "Bordures (left, top, right, bottom) de l'icône de main");
    /// <summary>
    /// Several images make the icon an animation, with IconsTime as the delay between two frames.
    /// </summary>
    public static DynamicScreenModuleStyle Icons = new DynamicScreenModuleStyle("DynamicScreenModule_Icon", InfosType.ImageArray, "Liste des images pour l'icon, plusieurs images possibles pour une animation");
    public static DynamicScreenModuleStyle IconsTime = new DynamicScreenModuleStyle("DynamicScreenModule_IconTime", InfosType.Float, "Temps entre 2 images");
	
	public DynamicScreenModuleStyle(string name, InfosType type, string desc) : base(name, type, desc) { }
}

/// <summary>
/// Cette classe est la classe de data du plugin de l'écran dynamique
/// </summary>
public class DynamicScreenModuleData : InfosEnum
{
	public override EnumerationType GetEnumType() { return EnumerationType.Data; }
	public override string GetRefClassName() { return "DynamicScreenModule"; }
	public override MenuType GetMenuType() { return MenuType.Module; }

	public static DynamicScreenModuleData Images = new DynamicScreenModuleData("images", InfosType.ImageArray, "Liste des médias à afficher sur l'écran dynamique, ");
	/// <summary>
	/// Times pairs with Images by index, so both arrays need the same length. Videos ignore their
	/// entry, which is set to -1.
	/// </summary>
	public static DynamicScreenModuleData Times = new DynamicScreenModuleData("times", InfosType.FloatArray, "temps d'affichage associés à chaque media, en secondes (les vidéos ignorent cette valeur mais le nombre de temps et de media doit être identique, mettre -1 pour les videos");
	public DynamicScreenModuleData(string name, InfosType type, string desc) : base(name, type, desc) { }
}
