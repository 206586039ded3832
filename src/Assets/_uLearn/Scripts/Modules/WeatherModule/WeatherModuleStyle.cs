/*
 * Defines a fixed set of image style entries for WeatherModule, each built through the InfosEnum
 * base constructor from a name, the Image info type and a French description. The overrides mark
 * every entry as a Style enumeration in the Module menu. The entries are static fields, created
 * when the class is first initialized.
 */
using UnityEngine;

public class WeatherModuleStyle : InfosEnum
{
    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Style;
    }

    public override MenuType GetMenuType()
    {
        return MenuType.Module;
    }

    /// <summary>
    /// The linked class is named only by this string literal, so renaming that class means changing
    /// this string by hand.
    /// </summary>
    public override string GetRefClassName()
    {
        return "WeatherModule";
    }

    public WeatherModuleStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {
    }
    /// <summary>
    /// Each entry's name is the prefix WeatherModule_ followed by its field's own suffix.
    /// </summary>
    public static WeatherModuleStyle _01d = new WeatherModuleStyle("WeatherModule_01d", InfosType.Image, "Icon ensoleillé ");
    public static WeatherModuleStyle _02d = new WeatherModuleStyle("WeatherModule_02d", InfosType.Image, "Icon ensoleillé + quelque nuages");
    public static WeatherModuleStyle _03d = new WeatherModuleStyle("WeatherModule_03d", InfosType.Image, "Icon nuageux");
    public static WeatherModuleStyle _04d = new WeatherModuleStyle("WeatherModule_04d", InfosType.Image, "Icon très nuageux");
    public static WeatherModuleStyle _09d = new WeatherModuleStyle("WeatherModule_09d", InfosType.Image, "Icon de pluie");
    public static WeatherModuleStyle _10d = new WeatherModuleStyle("WeatherModule_10d", InfosType.Image, "Icon de pluie + soleil");
    public static WeatherModuleStyle _11d = new WeatherModuleStyle("WeatherModule_11d", InfosType.Image, "Icon d'orage");
    public static WeatherModuleStyle _13d = new WeatherModuleStyle("WeatherModule_13d", InfosType.Image, "Icon de neige");
    public static WeatherModuleStyle _50d = new WeatherModuleStyle("WeatherModule_50d", InfosType.Image, "Icon de brouillard");
}
