/// <summary>
/// Three image style entries, one per journey shape: one-way, return and loop. They are grouped as
/// Style under the "Journey" reference class and MenuType.Other, and the constructor forwards key,
/// type and description to InfosEnum.
/// </summary>
public class JourneyStyle : InfosEnum
{
	public static JourneyStyle AllerSimple			= new JourneyStyle("Journey_aller_simple", InfosEnum.InfosType.Image, "Icone aller simple");
	public static JourneyStyle AllerRetour			= new JourneyStyle("Journey_aller_retour", InfosEnum.InfosType.Image, "Icone aller-retour");
	public static JourneyStyle Boucle				= new JourneyStyle("Journey_boucle", InfosEnum.InfosType.Image, "Icone boucle");

	public JourneyStyle(string name, InfosType type, string description) : base(name, type, description)
	{
	}

	public override EnumerationType GetEnumType() { return EnumerationType.Style; }
	public override string GetRefClassName() { return "Journey"; }
	public override MenuType GetMenuType() { return MenuType.Other; }
}
