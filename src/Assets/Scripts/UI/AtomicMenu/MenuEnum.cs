/// <summary>
/// Declares style keys as static instances of InfosEnum subclasses, each built from a key name, a
/// value type and a description handed to the base constructor. Each class reports
/// EnumerationType.Style and MenuType.Other. Each also reports a reference class name equal to the
/// prefix its keys share, such as "_Text" for "_Text_font". A key name is that prefix, an
/// underscore and a property name.
/// </summary>
public class MaterialContent_Style : InfosEnum
{
    /// <summary>
    /// Sole material key: an image value stored under "_Material_img".
    /// </summary>
    public static MaterialContent_Style image = new MaterialContent_Style("_Material_img", InfosType.Image, "");


    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Style;
    }

    public override string GetRefClassName()
    {
        return "_Material";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.Other;
    }

    /// <summary>
    /// The constructor is public, so keys beyond these static instances can be created.
    /// </summary>
    public MaterialContent_Style(string name, InfosType type, string desc)
       : base(name, type, desc)
    {

    }
}


/// <summary>
/// Holds foreground and background pairs. Each pair has one color key and one image key, and the
/// background keys use a "bg-" property prefix.
/// </summary>
public class ImageContent_Style : InfosEnum
{
    public static ImageContent_Style blendColor = new ImageContent_Style("_ImageContentStyle_blendColor", InfosType.Color, "");
    public static ImageContent_Style image = new ImageContent_Style("_ImageContentStyle_image", InfosType.Image, "");
    public static ImageContent_Style bgBlendColor = new ImageContent_Style("_ImageContentStyle_bg-blendColor", InfosType.Color, "");
    public static ImageContent_Style bgImage = new ImageContent_Style("_ImageContentStyle_bg-image", InfosType.Image, "");

    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Style;
    }

    public override string GetRefClassName()
    {
        return "_ImageContentStyle";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.Other;
    }

    public ImageContent_Style(string name, InfosType type, string desc)
       : base(name, type, desc)
    {

    }
}


/// <summary>
/// Text keys. For the string-typed ones, the accepted values appear only in their descriptions,
/// separated by '|'.
/// </summary>
public class Text_Style : InfosEnum
{
    public static Text_Style TextColor = new Text_Style("_Text_text-color", InfosType.Color, "Couleur du texte");
    public static Text_Style VerticalAlign = new Text_Style("_Text_vertical-align", InfosType.String, "top | middle | bottom");
    public static Text_Style HorizontalAlign = new Text_Style("_Text_horizontal-align", InfosType.String, "left | center | right | justify | flush");
    public static Text_Style Font = new Text_Style("_Text_font", InfosType.Font, "Font");
    public static Text_Style FontStyle = new Text_Style("_Text_font-style", InfosType.String, "Font-Style : bold | italic | underlined | strikethrough | normal");
    /// <summary>
    /// Each key fixes the type its value must have: FontSize is an integer, while Overflow and
    /// AutoSize are booleans.
    /// </summary>
    public static Text_Style FontSize = new Text_Style("_Text_font-size", InfosType.Integer, "Taille du texte");
    public static Text_Style Overflow = new Text_Style("_Text_overflow", InfosType.Boolean, "Si vrai le texte dépassera de la zone prévue s'il est plus long");
    public static Text_Style AutoSize = new Text_Style("_Text_autosize", InfosType.Boolean, "Ajustement automatique de la taille du texte");
    public static Text_Style Case = new Text_Style("_Text_case", InfosType.String, "Casse :  lower | upper");

    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Style;
    }

    public override string GetRefClassName()
    {
        return "_Text";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.Other;
    }


    /// <summary>
    /// Passes its three arguments unchanged to InfosEnum.
    /// </summary>
    public Text_Style(string name, InfosType type, string desc)
       : base(name, type, desc)
    {

    }
}
