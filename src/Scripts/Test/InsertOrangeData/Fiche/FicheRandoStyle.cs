/// <summary>
/// Classe de style pour le menu "FicheRando"
/// </summary>
public class FicheRandoStyle : FicheBaseStyle
{

	/// <summary>
	/// Adds two Image-typed notation entries on top of the sheet style entries inherited from
	/// FicheBaseStyle.
	/// </summary>
	public static FicheRandoStyle Notation			= new FicheRandoStyle("FicheRando_notation_icon", InfosEnum.InfosType.Image, "Image utilisé pour la notation");
	public static FicheRandoStyle Notation_off		= new FicheRandoStyle("FicheRando_notation_icon_off", InfosEnum.InfosType.Image, "Image utilisé pour la notation (version 'éteinte' permettant de visualiser la notation maximale)");

	public FicheRandoStyle(string name, InfosType type, string description):base(name, type, description)
	{
	}

	/// <summary>
	/// Only the reference class name changes here, to "FicheRando". The enum type and menu type
	/// match what FicheBaseStyle already returns.
	/// </summary>
	public override EnumerationType GetEnumType() { return EnumerationType.Style; }
	public override string GetRefClassName() { return "FicheRando"; }
	public override MenuType GetMenuType() { return MenuType.Main; }
}
