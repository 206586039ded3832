/// <summary>
/// Declares the style settings of the JalrobexMenu template as static instances, each pairing a
/// key, a value kind (color, image or integer) and a French description of what to provide. The
/// constructor passes null as the fourth base argument, and the three overrides give every entry
/// the same enumeration type Style, reference class name "JalrobexMenu" and menu type Template.
/// Entries therefore differ only in their constructor arguments. The static initializers run in
/// source order when the class is first used.
/// </summary>
public class JalrobexMenuStyle : InfosEnum
    {
        /// <summary>
        /// Only the key, the value kind and the description vary per entry; the base always
        /// receives null as its fourth parameter.
        /// </summary>
        public JalrobexMenuStyle(string name, InfosType type, string description)
            : base(name, type, description, null)
        {
        }

        /// <summary>
        /// Every instance returns the same value, which places all entries declared here under the
        /// Style enumeration.
        /// </summary>
        public override EnumerationType GetEnumType()
        {
            return EnumerationType.Style;
        }

        /// <summary>
        /// A literal rather than a name derived from the type, so it stays as written even if the
        /// class is renamed.
        /// </summary>
        public override string GetRefClassName()
        {
            return "JalrobexMenu";
        }

        public override MenuType GetMenuType()
        {
            return MenuType.Template;
        }

        /// <summary>
        /// Keys share the JalrobexMenu_ prefix but mix underscores, hyphens and casing, so any
        /// lookup by key must match them exactly as written.
        /// </summary>
        public static JalrobexMenuStyle HomeBackgroundColor = new JalrobexMenuStyle("JalrobexMenu_homBgColor", InfosType.Color, "Couleur de fond de la page d'accueil");
        public static JalrobexMenuStyle ButtonsBackgroundColor = new JalrobexMenuStyle("JalrobexMenu_ButtonsBgColor", InfosType.Color, "Couleur de fond des boutons accueil et retoure");
        public static JalrobexMenuStyle TextButtonsColor = new JalrobexMenuStyle("JalrobexMenu_ButtonsTxtColor", InfosType.Color, "Couleur de text des boutons accueil et retoure");
        public static JalrobexMenuStyle header = new JalrobexMenuStyle("JalrobexMenu_header", InfosType.Image, "Image d'en tête présente sur tous les menus de navigation");
        /// <summary>
        /// The only Integer entry; its description says the value is the header height in pixels.
        /// </summary>
        public static JalrobexMenuStyle headerHeight = new JalrobexMenuStyle("JalrobexMenu_headerHeight", InfosType.Integer, "Hauteur du header, en pixel");
        public static JalrobexMenuStyle logo = new JalrobexMenuStyle("JalrobexMenu_logo", InfosType.Image, "Image affichée sur la page d'accueil");
        /// <summary>
        /// The description holds a layout rule: the image is 500px wide and either 145px or 530px
        /// high. With the taller image, the top 100px show at first and a click reveals the rest
        /// over the start buttons.
        /// </summary>
        public static JalrobexMenuStyle partners = new JalrobexMenuStyle("JalrobexMenu_partners", InfosType.Image, "Image des partenaires doit respectés les règles : 500px de large et soit 145 de hauteur, soit 530px, dans ce cas on affichera les 100px du haut de base, et on devra cliquer pour afficher le reste de l'image qui se superposera sur les boutons de démarrage");
        public static JalrobexMenuStyle partnersColor = new JalrobexMenuStyle("JalrobexMenu_partners-color", InfosType.Color, "Couleur du bouton partenaire");
        public static JalrobexMenuStyle byEvlarel = new JalrobexMenuStyle("JalrobexMenu_byEvlarel", InfosType.Image, "Image du bas de l'accueil avec logo Evlarel en général (500px de large par 40px de haut)");
        public static JalrobexMenuStyle partners_fgColor = new JalrobexMenuStyle("JalrobexMenu_partners_fg-color", InfosType.Color, "Couleur du texte du bouton partenaire");
        public static JalrobexMenuStyle startArrow = new JalrobexMenuStyle("JalrobexMenu_startArrow", InfosType.Image, "Flèche sur le bouton démarrer");
        public static JalrobexMenuStyle startColor = new JalrobexMenuStyle("JalrobexMenu_start-color", InfosType.Color, "Couleur du bouton démarrer");
        public static JalrobexMenuStyle home = new JalrobexMenuStyle("JalrobexMenu_home-icon", InfosType.Image, "Icone Accueil");
        public static JalrobexMenuStyle homeColor = new JalrobexMenuStyle("JalrobexMenu_home-color", InfosType.Color, "Couleur icon accueil");
        public static JalrobexMenuStyle back = new JalrobexMenuStyle("JalrobexMenu_back-icon", InfosType.Image, "Icone retour");
        public static JalrobexMenuStyle backColor = new JalrobexMenuStyle("JalrobexMenu_back-color", InfosType.Color, "Couleur Icone retour");

        /// <summary>
        /// The remaining entries add winter variants of the header and logo, plus the colors and
        /// icons of the summer/winter switch.
        /// </summary>
        public static JalrobexMenuStyle header_winter = new JalrobexMenuStyle("JalrobexMenu_header_winter", InfosType.Image, "header utilisé en hiver");
        public static JalrobexMenuStyle header_bgColor = new JalrobexMenuStyle("JalrobexMenu_header_bgColor", InfosType.Color, "Couleur de fond du header");
        public static JalrobexMenuStyle logo_winter = new JalrobexMenuStyle("JalrobexMenu_logo_winter", InfosType.Image, "Image d'accueil utilisée en hiver");
        public static JalrobexMenuStyle navigationButtonBorderColor = new JalrobexMenuStyle("JalrobexMenu_navigationButtonBorderColor", InfosType.Color, "Couleur des bordures des boutons de navigations");
        /// <summary>
        /// According to the descriptions, the selected text color is the winter label and the
        /// unselected one is the summer label.
        /// </summary>
        public static JalrobexMenuStyle toggleTextColor_selected = new JalrobexMenuStyle("JalrobexMenu_toggleText_selected", InfosType.Color, "Couleur text hiver du switch été/hiver");
        public static JalrobexMenuStyle toggleTextColor_unselected = new JalrobexMenuStyle("JalrobexMenu_toggleText_unselected", InfosType.Color, "Couleur text été switch été/hiver");
        public static JalrobexMenuStyle toggleImage_winter = new JalrobexMenuStyle("JalrobexMenu_toggleImage_winter", InfosType.Image, "Icone hiver du switch été/hiver");
        public static JalrobexMenuStyle toggleImage_summer = new JalrobexMenuStyle("JalrobexMenu_toggleImage_summer", InfosType.Image, "Icone été switch été/hiver");
        public static JalrobexMenuStyle toggleColor_winter = new JalrobexMenuStyle("JalrobexMenu_toggleColor_winter", InfosType.Color, "Couleur hiver du losange du switch été/hiver");
        public static JalrobexMenuStyle toggleColor_summer = new JalrobexMenuStyle("JalrobexMenu_toggleColor_summer", InfosType.Color, "Couleur été du losange du switch été/hiver");
        public static JalrobexMenuStyle toggleBgColor_winter = new JalrobexMenuStyle("JalrobexMenu_toggleBgColor_winter", InfosType.Color, "Couleur hiver du fond switch été/hiver");
        public static JalrobexMenuStyle toggleBgColor_summer = new JalrobexMenuStyle("JalrobexMenu_toggleBgColor_summer", InfosType.Color, "Couleur été du fond switch été/hiver");
    }
