/// <summary>
/// Declares two image style entries for bike types, VTT and Cyclo. Both are reported as Style under
/// the "BikeType" reference class and MenuType.Other, not the main menu.
/// </summary>
public class BikeTypeStyle : InfosEnum
{

	public static BikeTypeStyle VTT					= new BikeTypeStyle("BikeType_vtt", InfosEnum.InfosType.Image, "Icone aller simple");
	public static BikeTypeStyle Cyclo				= new BikeTypeStyle("BikeType_cyclo", InfosEnum.InfosType.Image, "Icone aller-retour");


	public BikeTypeStyle(string name, InfosType type, string description) : base(name, type, description)
	{
	}

	public override EnumerationType GetEnumType() { return EnumerationType.Style; }
	public override string GetRefClassName() { return "BikeType"; }
	public override MenuType GetMenuType() { return MenuType.Other; }
}
