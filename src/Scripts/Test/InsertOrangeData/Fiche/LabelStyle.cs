/// <summary>
/// Style entries for a label: an image icon and a String-typed text entry. They are filed under the
/// "Label" reference class with MenuType.Other.
/// </summary>
public class LabelStyle : InfosEnum
{
	public static LabelStyle Icon				= new LabelStyle("Label_icon", InfosEnum.InfosType.Image, "Icon du label");
	public static LabelStyle Text				= new LabelStyle("Label_text", InfosEnum.InfosType.String, "Text du label");

	public LabelStyle(string name, InfosType type, string description) : base(name, type, description)
	{
	}

	public override EnumerationType GetEnumType() { return EnumerationType.Style; }
	public override string GetRefClassName() { return "Label"; }
	public override MenuType GetMenuType() { return MenuType.Other; }
}
