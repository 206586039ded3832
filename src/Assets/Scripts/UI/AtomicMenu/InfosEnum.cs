/// <summary>
/// Base of every style key and data key: its Value is the key read in the styles file or in a content node.
/// </summary>
public abstract class InfosEnum
{
    public enum InfosType { Vector2, Vector4, Image, ImageArray, Color, String, StringArray, Font, Integer, Boolean, Float, FloatArray, Node, Video }

    public enum EnumerationType { Style, Data }

    public enum MenuType { Main, MenuItem, Module, Template, Other }

    public string Value { get; private set; }

    protected InfosEnum(string name, InfosType type, string description, InfosEnum parent = null)
    {
        Value = name;
    }

    public abstract EnumerationType GetEnumType();

    public abstract string GetRefClassName();

    public abstract MenuType GetMenuType();
}
