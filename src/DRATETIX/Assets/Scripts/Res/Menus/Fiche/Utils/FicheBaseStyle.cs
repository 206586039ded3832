/// <summary>
/// Classe de style de base pour toutes les fiche
/// </summary>
public class FicheBaseStyle : InfosEnum
{

    /// <summary>
    /// Each static instance is one style entry. It passes a key, a value type and a French label
    /// unchanged to the InfosEnum base constructor. These four are Color-typed.
    /// </summary>
    public static FicheBaseStyle FicheBackgroundColor     = new FicheBaseStyle("Fiche_background_color", InfosType.Color, "Couleur de fond");
    public static FicheBaseStyle FicheTextColor           = new FicheBaseStyle("Fiche_text_color", InfosType.Color, "Couleur du texte");
    public static FicheBaseStyle FicheBlocColor           = new FicheBaseStyle("Fiche_bloc-color", InfosType.Color, "Couleur du texte dans les blocs");
    public static FicheBaseStyle FicheTextBlocColor       = new FicheBaseStyle("Fiche_textBloc_color", InfosType.Color, "Couleur des blocs");

    /// <summary>
    /// The entries from here on use InfosType.Image rather than Color, so they hold the quote-mark
    /// pictures and the contact icons (address, mail, web, phone) instead of colours.
    /// </summary>
    public static FicheBaseStyle closeQuote				  = new FicheBaseStyle("Fiche_closeQuote", InfosType.Image, "Image des guillemets démarrant la description");
    public static FicheBaseStyle openQuote				  = new FicheBaseStyle("Fiche_openQuote", InfosType.Image, "Image des guillemets démarrant la description");
    public static FicheBaseStyle address                  = new FicheBaseStyle("Fiche_address", InfosType.Image, "Icone adresse");
    public static FicheBaseStyle mail                     = new FicheBaseStyle("Fiche_mail", InfosType.Image, "Icone mail");
    public static FicheBaseStyle web                      = new FicheBaseStyle("Fiche_web", InfosType.Image, "Icone web");
    public static FicheBaseStyle phone                    = new FicheBaseStyle("Fiche_phone", InfosType.Image, "Icone phone");




    /// <summary>
    /// These overrides report every entry of this class as a Style enumeration under the
    /// "FicheBase" reference class and MenuType.Main. Subclasses such as FicheRandoStyle override
    /// them again.
    /// </summary>
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "FicheBase"; }
    public override MenuType GetMenuType() { return MenuType.Main; }
    public FicheBaseStyle(string name, InfosType type, string desc) : base(name, type, desc)
    {
    }
}
