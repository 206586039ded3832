/// <summary>
/// Declares the JSON keys a track sheet reads from a node's content, each with a value type and a
/// description. Keys built with a parent, such as MarkupTitle under Markup, name fields inside that
/// parent's object. FicheRando reads the Value of these fields to index ContentNode. The overrides
/// tag the set as data keys for the FicheRando main menu.
/// </summary>
public class FicheRandoData : InfosEnum
{
	public static FicheRandoData DescriptionTrack					= new FicheRandoData("description", InfosEnum.InfosType.String, "Description du parcours");

	/// <summary>
	/// Object key: MarkupTitle and MarkupColor are read from inside it, not from the top level of
	/// the content.
	/// </summary>
	public static FicheRandoData Markup								= new FicheRandoData("balisage", InfosEnum.InfosType.Node, "Noeud contenant les information de balisage"); //node
	public static FicheRandoData MarkupTitle						= new FicheRandoData("title", InfosEnum.InfosType.String, "Nom du balisage (ex : Jaune, Vert, Bleu n°5, Papillon)", Markup); //txt
	/// <summary>
	/// The value is looked up as a style name, and the matching style supplies the markup color and
	/// icon background.
	/// </summary>
	public static FicheRandoData MarkupColor						= new FicheRandoData("color", InfosEnum.InfosType.String, "Couleur de balisage. Il s'agit d'un mot clé qui permet de récupérer une icône ou de créé l'icone à la volée.", Markup);


	public static FicheRandoData Images								= new FicheRandoData("images", InfosEnum.InfosType.ImageArray, "Urls des images");
	public static FicheRandoData Departure							= new FicheRandoData("departure", InfosEnum.InfosType.String, "Texte du bloc \"Lieu de départ\", descriptif d'accès au lieu de départ de la randonnée");
	public static FicheRandoData City								= new FicheRandoData("city", InfosEnum.InfosType.String, "Commune de départ");

	public static FicheRandoData Topo								= new FicheRandoData("ref_topoguide", InfosEnum.InfosType.String, "Référence  des topoguides liés à la randonnée");
	/// <summary>
	/// Each entry is a style name, and only styles defining both an icon and a text become labels.
	/// </summary>
	public static FicheRandoData Labels								= new FicheRandoData("labels", InfosEnum.InfosType.StringArray, "Liste des labels liés à la rando, chaque item de la liste est lié à un style qui permet d'afficher un texte et une icône pour chaque label");
	
	public static FicheRandoData BikeType							= new FicheRandoData("type_velo", InfosEnum.InfosType.String, "Valeurs gérées : Cyclo | VTT. Affiche le type de trajet pour les parcours vélo");
	/// <summary>
	/// Shown with the decimal point replaced by a comma, and "0" counts as missing.
	/// </summary>
	public static FicheRandoData Distance							= new FicheRandoData("distance", InfosEnum.InfosType.Float, "Distance du parcours, en kilomètres");
	/// <summary>
	/// When blank, the sheet falls back to the track's altitude range.
	/// </summary>
	public static FicheRandoData Elevation							= new FicheRandoData("denivele", InfosEnum.InfosType.Integer, "Dénivelé de la randonnée, en mètres");

	public static FicheRandoData Duration							= new FicheRandoData("duree", InfosEnum.InfosType.String, "Durée de randonnée au format d'affichage. (ex : 2h30, 1jour, 30min, 6h)");
	/// <summary>
	/// Used instead of duree whenever duree parses as an integer.
	/// </summary>
	public static FicheRandoData DurationStr						= new FicheRandoData("durationStr", InfosEnum.InfosType.String, "Durée de randonnée au format d'affichage. (ex : 2h30, 1jour, 30min, 6h)");

	/// <summary>
	/// The sheet matches "Aller" and "Aller-retour" exactly, and any other value is shown as a
	/// loop.
	/// </summary>
	public static FicheRandoData TripType							= new FicheRandoData("type_trajet", InfosEnum.InfosType.String, "type du trajet : boucle | aller_simple | aller_retour");

	public static FicheRandoData Difficulty							= new FicheRandoData("difficulty", InfosEnum.InfosType.Node, "Difficulté du parcours");
	public static FicheRandoData DifficultyTitle					= new FicheRandoData("text", InfosEnum.InfosType.String, "Difficulté du parcours", Difficulty);
	public static FicheRandoData DifficultyValue					= new FicheRandoData("value", InfosEnum.InfosType.Integer, "Valeur de difficulté", Difficulty);
	/// <summary>
	/// When absent, the sheet uses 4 as the maximum.
	/// </summary>
	public static FicheRandoData DifficultyMaxValue					= new FicheRandoData("max_value", InfosEnum.InfosType.Integer, "Valeur de difficulté maximale possible", Difficulty);

	/// <summary>
	/// Each item is an object whose url field is read; the sheet reads these through
	/// FicheServiceBaseData keys.
	/// </summary>
	public static FicheRandoData Medias = new FicheRandoData ("medias", InfosEnum.InfosType.ImageArray, "Listes des médias liés au poi, seule la première image est affiché pour le moment");
	public static FicheRandoData Medias_URL = new FicheRandoData ("url", InfosEnum.InfosType.String, "url de du media", Medias);
	public static FicheRandoData Medias_Type = new FicheRandoData ("type", InfosEnum.InfosType.String, "type de media", Medias);
	public static FicheRandoData Medias_Credits = new FicheRandoData ("credits", InfosEnum.InfosType.String, "credits lié au média, à afficher", Medias);

	/// <summary>
	/// parent is null for top-level keys and set for fields nested inside an object key.
	/// </summary>
	public FicheRandoData(string name, InfosType type, string desc, FicheRandoData parent=null) : base(name, type, desc, parent)
	{
	}

	public override EnumerationType GetEnumType() { return EnumerationType.Data; }
	public override string GetRefClassName() { return "FicheRando"; }
	public override MenuType GetMenuType() { return MenuType.Main; }
}
