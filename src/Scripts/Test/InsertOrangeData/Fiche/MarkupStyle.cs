/// <summary>
/// Two style entries for trail markup: a Color for the markup and an Image used behind the icon.
/// Both are reported as Style under the "Markup" reference class and MenuType.Other, and the
/// constructor passes its values straight to InfosEnum.
/// </summary>
public class MarkupStyle : InfosEnum
{

	/// <summary>
	/// Couleur du balisage.
	/// </summary>
	public static MarkupStyle Balisage_Color		= new MarkupStyle("Markup_color_balisage", InfosEnum.InfosType.Color, "Couleur du balisage");
	public static MarkupStyle Balisage_Type			= new MarkupStyle("Markup_type_balisage", InfosEnum.InfosType.Image, "Image en fond de l'icone");



	public MarkupStyle(string name, InfosType type, string description) : base(name, type, description)
	{
	}

	public override EnumerationType GetEnumType() { return EnumerationType.Style; }
	public override string GetRefClassName() { return "Markup"; }
	public override MenuType GetMenuType() { return MenuType.Other; }
	
}
