/// <summary>
/// Declares the data keys of a service sheet: image URLs, a media list, and a url key nested under
/// the media list through its parent. Every key reports a Data enumeration type, the class name
/// "FicheServiceBase" and the Main menu type.
/// </summary>
public class FicheServiceBaseData : InfosEnum
{
	public static FicheServiceBaseData Images			= new FicheServiceBaseData("images", InfosEnum.InfosType.ImageArray, "Urls des images");
	public static FicheServiceBaseData Medias			= new FicheServiceBaseData("medias", InfosEnum.InfosType.ImageArray, "Listes des médias liés à la fiche");
	public static FicheServiceBaseData Medias_URL		= new FicheServiceBaseData("url", InfosEnum.InfosType.String, "url du media", Medias);

	public FicheServiceBaseData(string name, InfosType type, string desc, FicheServiceBaseData parent = null) : base(name, type, desc, parent)
	{
	}

	public override EnumerationType GetEnumType() { return EnumerationType.Data; }
	public override string GetRefClassName() { return "FicheServiceBase"; }
	public override MenuType GetMenuType() { return MenuType.Main; }
}
