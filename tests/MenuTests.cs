/*
 * Drives the menu tree through TestProgram's navigation and taps, then reads what it built under
 * the main canvas's "JalrobexMenu" object, in the daily stats file and in the map objects'
 * visibility. PrepareData writes the media and merges entries into the open / closed file. The
 * helpers find the single open menu under Content, find list items by their data node's Id, and
 * read texts, sprites and colours by hierarchy path. Most tests begin with Wake and end by
 * navigating to "/". The application switch test restores the default configuration and styles in
 * a finally block, so the tests after it see the usual timeout of 60 s.
 */
using static TestProgram;
using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// The menu tree through JalrobexMenu, the menu items, the hike and circuit cards, SwitchApplication (data: json-fr/menus.json).
/// </summary>
public class MenuTests
{
    public static void PrepareData()
    {
        // 8 x 4 images, each URL used once (MediaManager downloads a URL as often as the data names it)
        for (int i = 1; i <= 4; i++)
        {
            File.WriteAllBytes(Path.Combine(TestProgram.Www, "m-photo" + i + ".png"), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAECAIAAAA8r+mnAAAAD0lEQVR4nGP4jwMwUE8CAK6yX6G1mTQiAAAAAElFTkSuQmCC"));
        }
        File.WriteAllBytes(Path.Combine(TestProgram.Www, "m-film.mp4"), new byte[64]);

        // Open / closed tracks, added to what other tests serve
        string lPath = Path.Combine(TestProgram.Www, "openclose.json");
        // Reads any file that is already there and adds two keys, so entries written by other
        // tests' data survive. m-oc-marmottes is open, m-oc-loup closed.
        JSONNode lOpen = File.Exists(lPath) ? JSON.Parse(File.ReadAllText(lPath)) : new JSONObject();
        lOpen["m-oc-marmottes"] = true;
        lOpen["m-oc-loup"] = false;
        File.WriteAllText(lPath, lOpen.ToString());
    }

    /// <summary>
    /// These properties look the hierarchy and the file up again on each access. Stats rereads the
    /// whole day's file, so Stats.Last() is always the newest record.
    /// </summary>
    static MenuManager Menus => BaseApplication.GetInstance().MenuMgr;
    static Transform View => BaseApplication.GetInstance().MainCanvas.transform.Find("JalrobexMenu");
    static Transform Content => View.Find("Content");
    static string[] Stats => File.ReadAllLines(Path.Combine(TestProgram.Root, "Stats", "stats_" + TestProgram.Today + ".txt"));

    /// <summary>
    /// Content must hold exactly one child, the open menu. GetComponent gives null when it lacks T,
    /// which the caller at 631 asserts against.
    /// </summary>
    static T Open<T>() where T : Component
    {
        Assert.Equal(1, Content.childCount);
        return Content.GetChild(0).GetComponent<T>();
    }

    /// <summary>
    /// Single throws when no child, or several children, carry the Id, or when a child has more
    /// than one IMenu component, so a duplicate item fails the test here.
    /// </summary>
    static Transform Item(Transform pList, string pId) =>
        pList.Cast<Transform>().Single(t => t.GetComponents<Component>().OfType<IMenu<InfosEnum, InfosEnum>>().Single().CurrentData.Id == pId);

    /// <summary>
    /// Find gives null on a wrong path, so these helpers then throw rather than return a default.
    /// </summary>
    static string TextOf(Transform pRoot, string pPath) => pRoot.Find(pPath).GetComponent<Text>().text;
    static bool Shown(Transform pRoot, string pPath) => pRoot.Find(pPath).gameObject.activeSelf;
    static Sprite SpriteOf(Transform pRoot, string pPath) => pRoot.Find(pPath).GetComponent<Image>().sprite;
    static Color ColorOf(Transform pRoot, string pPath) => pRoot.Find(pPath).GetComponent<Graphic>().color;
    static Sprite Art(string pPath) => Resources.Load<Sprite>(pPath);
    static bool Visible(string pId) => DataManager.GetInstance().GetNode(pId).MapObject.gameObject.activeSelf;

    static Color Hex(string pRgb)
    {
        // "#F2C200" gives 0xF2C200. The byte casts keep the low 8 bits of each shift: 0xF2 for
        // red, 0xC2 for green and 0x00 for blue, with alpha fixed at 255.
        int lRgb = Convert.ToInt32(pRgb.Substring(1), 16);
        return new Color32((byte)(lRgb >> 16), (byte)(lRgb >> 8), (byte)lRgb, 255);
    }

    /// <summary>
    /// Waits a full second after the tap so that the target menu has opened before the asserts. The
    /// qualified call reaches TestProgram's own Tap, which this method hides.
    /// </summary>
    static void Tap(Transform pTarget)
    {
        TestProgram.Tap(pTarget);
        StandIn.Run(1f);
    }

    [Fact]
    public void NavigateTo_OpensTheNodesTemplate_ClosesThePrevious_RecordsTheConsultation_BackAndHomeReturn_ListKeptPerUrl()
    {
        Wake();
        // A bare id resolves to its full URL, "/m-liste".
        TestProgram.NavigateTo("m-liste");
        SimpleListMenu lList = Open<SimpleListMenu>();
        Assert.Equal("/m-liste", Menus.CurrentUrl);
        Assert.Equal("Menus de test", TextOf(lList.transform, "Title"));
        // A zero offsetMin means the list fills its parent from the lower-left corner.
        Assert.Equal(Vector2.zero, lList.RectTr.offsetMin);
        Assert.False(Shown(View, "Home"));
        Assert.True(Shown(View, "Header"));
        Assert.EndsWith(";/m-liste;consultation;Menus de test", Stats.Last());
        // The record count before the unknown URL. The assert at 636 shows that only the card's
        // consultation is added, so the failed navigation records nothing.
        int lStats = Stats.Length;
        TestProgram.NavigateTo("/m-liste/nulle-part");
        Assert.Equal("/m-liste", Menus.CurrentUrl);

        // A tap on a hike's item: its card opens, the list closes and hides its tracks, the hike's stays (its card selects it)
        RectTransform lContent = (RectTransform)lList.transform.Find("List/Content");
        Transform lItem = Item(lContent, "m-col");
        // A scroll offset of 40 that Back must bring back at 643.
        lContent.anchoredPosition = new Vector2(0, 40);
        Tap(lItem);
        Assert.Equal("/m-liste/m-col", Menus.CurrentUrl);
        Assert.NotNull(Open<FicheRando>());
        // Unity's == reports a destroyed object as null, so the list component is gone and not
        // merely hidden.
        Assert.True(lList == null);
        Assert.True(Visible("m-col"));
        Assert.False(Visible("m-lac"));
        Assert.EndsWith(";/m-liste/m-col;consultation;Le col", Stats.Last());
        Assert.Equal(lStats + 1, Stats.Length);

        // Back: the list, with the items it built and its position
        Tap(View.Find("Header/BackButton"));
        Assert.Equal("/m-liste", Menus.CurrentUrl);
        lContent = (RectTransform)Open<SimpleListMenu>().transform.Find("List/Content");
        // The same Transform instance, so the list came back with the items it had built rather
        // than new ones.
        Assert.Same(lItem, Item(lContent, "m-col"));
        Assert.Equal(new Vector2(0, 40), lContent.anchoredPosition);
        // Puts the scroll back to zero.
        lContent.anchoredPosition = Vector2.zero;

        Tap(View.Find("Header/HomeButton"));
        Assert.Equal("/", Menus.CurrentUrl);
        Assert.Equal(0, Content.childCount);
        Assert.True(Shown(View, "Home"));
        Assert.False(Shown(View, "Header"));
    }

    [Fact]
    public void SeasonSwitch_ATapOnItsMiddleSwitchesTheSeason_AtHomeAndWithAHikeCardOpen()
    {
        Wake();
        SeasonEnum lSeason = Season.selectedSeason;
        Tap(View.Find("SeasonSwitch"));
        // Toggling twice gives back the first value at 665, so the switch alternates between two
        // seasons.
        Assert.NotEqual(lSeason, Season.selectedSeason);

        // The card shows the hike's elevation profile at the bottom of the screen
        TestProgram.NavigateTo("/m-liste/m-col");
        Assert.True(Module<SimulationModule>().mProfil.gameObject.activeSelf);
        Tap(View.Find("SeasonSwitch"));
        Assert.Equal(lSeason, Season.selectedSeason);
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Timeout_WithoutInput_GoesHome_AndActivatesTheIdleScreen()
    {
        Wake();
        TestProgram.NavigateTo("m-liste");
        // 58 s is below the configured 60 s timeout, so the list stays. The 2 s more at 677 reach
        // 60 and send the menus home.
        StandIn.Run(58f);
        Assert.Equal("/m-liste", Menus.CurrentUrl);

        StandIn.Run(2f);
        Assert.Equal("/", Menus.CurrentUrl);
        Assert.Equal(0, Content.childCount);
        // The idle screen exists when the run holds its data (the node "dynamicScreenData")
        if (DataManager.GetInstance().GetNode("dynamicScreenData") != null)
        {
            Assert.NotNull(GameObject.Find("DynamicScreenCanvas(Clone)"));
        }
        // Wakes again after the timeout, since it may have opened the idle screen.
        Wake();
    }

    [Fact]
    public void MenuItems_ShowTheirTextsStylesAndStates_SelectSwitchesColoursAndTheMapObject()
    {
        Wake();
        TestProgram.NavigateTo("m-liste");
        Transform lItems = Open<SimpleListMenu>().transform.Find("List/Content");
        Assert.Equal(9, lItems.childCount);

        // Rando: the duration, else the track's distance; the alt colour from the "color" style, else from the item's style
        Transform lLac = Item(lItems, "m-lac"), lCol = Item(lItems, "m-col");
        Assert.Equal("Le lac Vert", TextOf(lLac, "ItemName"));
        // m-lac has a duration in its data, while m-col falls back to its track's distance, "3
        // km".
        Assert.Equal("2h30", TextOf(lLac, "InfoTxt"));
        Assert.Equal("3 km", TextOf(lCol, "InfoTxt"));
        Assert.Equal(Hex("#F2C200"), ColorOf(lLac, "Background"));
        Assert.Equal(Hex("#2E5E8C"), ColorOf(lCol, "Background"));
        Assert.Equal(Hex("#CCCCCC"), ColorOf(lLac, "Separator(Clone)"));

        // Ski: open (green), closed (red), unknown to the open / closed data (hidden)
        Transform lOpen = Item(lItems, "m-piste-ouverte"), lClosed = Item(lItems, "m-piste-fermee");
        Assert.True(Shown(lOpen, "OpenClose") && Shown(lClosed, "OpenClose"));
        Assert.Equal(Color.green, ColorOf(lOpen, "OpenClose"));
        Assert.Equal(Color.red, ColorOf(lClosed, "OpenClose"));
        // An id missing from openclose.json hides the indicator rather than colouring it.
        Assert.False(Shown(Item(lItems, "m-piste-inconnue"), "OpenClose"));

        Assert.Same(Art("Fiche/boucle"), SpriteOf(Item(lItems, "m-icone"), "Icon"));

        VideoPlayer lPlayer = Item(lItems, "m-video").GetComponent<VideoPlayer>();
        Assert.Equal(Path.Combine(MediaManager.GetInstance().MediaFolder, "m-film.mp4"), lPlayer.url);
        // The video renders into a texture that the item's RawImage displays.
        Assert.Same(lPlayer.targetTexture, lPlayer.GetComponent<RawImage>().texture);

        // Image and text: the info key's value, the text styles, the content's image, the style's height
        Transform lImage = Item(lItems, "m-image");
        Assert.Equal(FontStyle.Bold, lImage.Find("ItemName").GetComponent<Text>().fontStyle);
        Assert.Equal(FontStyle.Italic, lImage.Find("ItemInfo").GetComponent<Text>().fontStyle);
        Assert.Equal("Saint-Lac", TextOf(lImage, "ItemInfo"));
        // 8 px wide, the width of the m-photo images written by PrepareData.
        Assert.Equal(8, SpriteOf(lImage, "ImageMask/Image").texture.width);
        Assert.Equal(90, ((RectTransform)lImage).rect.height);

        // Select / Deselect: the item's colours and its track (selected, a hidden track shows until deselected)
        DataNode lNode = DataManager.GetInstance().GetNode("m-lac");
        // Hides the track first, so that it showing at 731 comes from Select, and hiding again at
        // 734 from Deselect.
        lNode.MapObject.RefModule.Hide(lNode);
        Open<SimpleListMenu>().Select(lNode);
        Assert.Equal(Hex("#DDE8F2"), lLac.GetComponent<Button>().colors.normalColor);
        Assert.True(Visible("m-lac"));
        Open<SimpleListMenu>().Deselect(lNode);
        Assert.Equal(Color.white, lLac.GetComponent<Button>().colors.normalColor);
        Assert.False(Visible("m-lac"));
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void FicheRando_FillsEveryBlockFromTheContent_HandsTrackAndNodeToTheModules_AndClosingUndoesEach()
    {
        Wake();
        TestProgram.NavigateTo("m-lac");
        Transform lCard = Open<FicheRando>().transform;
        Assert.Equal("Le lac Vert", TextOf(lCard, "TitleLine/Title"));
        Assert.Equal("Une boucle facile autour du lac.", TextOf(lCard, "DescriptionBloc/Text"));
        Assert.Equal("Balisage jaune", TextOf(lCard, "FirstLine/BalisageBloc/Title"));
        Assert.Equal(Hex("#F2C200"), ColorOf(lCard, "FirstLine/BalisageBloc/IconBackground"));
        Assert.Equal("Facile", TextOf(lCard, "FirstLine/DifficultyBloc/Title"));
        Assert.Equal(new[] { "notation_on", "notation_off", "notation_off", "notation_off" },
            lCard.Find("FirstLine/DifficultyBloc/Icons").Cast<Transform>().Select(t => t.GetComponent<Image>().sprite.name));
        Assert.Equal("Aller-retour", TextOf(lCard, "FirstLine/TypeTrajet_ImageAndTextEntry/Text"));
        Assert.Same(Art("Fiche/aller_retour"), SpriteOf(lCard, "FirstLine/TypeTrajet_ImageAndTextEntry/Image"));
        Assert.Equal("VTT", TextOf(lCard, "FirstLine/TypeCyclo_ImageAndTextEntry/Text"));
        Assert.Same(Art("Fiche/vtt"), SpriteOf(lCard, "FirstLine/TypeCyclo_ImageAndTextEntry/Image"));

        // The numbers from the content: an integer "duree" gives way to "durationStr"
        Assert.Equal(new[] { "6,5", "2h30", "420m" }, new[] { "Distance", "Duration", "Elevation" }.Select(b => TextOf(lCard, "InfosRandoBloc/" + b + "/Value")));
        Assert.Equal(new[] { "Lieu de départ", "Parking de l'église", "Commune", "Saint-Lac", "Topoguide", "Topo n°12" },
            new[] { "Departure", "City", "Topo" }.SelectMany(b => new[] { "Title", "Text" }.Select(t => TextOf(lCard, "Infos/TitleAndTextBloc_" + b + "/" + t))));

        // Labels: only those with a style; two images: the viewer
        Transform lLabel = Assert.Single(lCard.Find("ImageAndTextGridBloc").Cast<Transform>().Where(t => t.gameObject.activeSelf));
        Assert.Equal("En famille", TextOf(lLabel, "Text"));
        Assert.Same(Art("Fiche/label_famille"), SpriteOf(lLabel, "Image"));
        // With two images the card hides the single Photo and shows the viewer with its Next
        // button.
        Assert.False(Shown(lCard, "Photo"));
        Assert.True(Shown(lCard, "ImageViewer/Next"));
        Assert.Equal(8, lCard.Find("ImageViewer/Image").GetComponent<RawImage>().texture.width);

        // The modules: the simulation, the download panel (its pdf), the children in 3D
        GameObject lSimulation = TestProgram.Module<SimulationModule>().gameObject, lDownload = TestProgram.Module<DownloadModule>().gameObject;
        // Opening the card has turned on the simulation, the download panel and the hike's child
        // POI. Going home at 773 must turn each of them off and destroy the card.
        Assert.True(lSimulation.activeSelf && lDownload.activeSelf && Visible("m-lac-parking"));

        TestProgram.NavigateTo("/");
        Assert.False(lSimulation.activeSelf || lDownload.activeSelf || Visible("m-lac-parking"));
        Assert.True(lCard == null);
    }

    [Fact]
    public void FicheCircuit_ListsItsPOIs_ShowsThemIn3D_AndATapNavigatesToOne()
    {
        Wake();
        TestProgram.NavigateTo("m-circuit");
        Transform lPois = Open<FicheCircuit>().transform.Find("POIContent");
        Assert.Equal(new[] { "Chapelle Saint-Jean", "Chapelle Sainte-Anne" }, lPois.Cast<Transform>().Select(t => TextOf(t, "ItemName")));
        Assert.True(Visible("m-chapelle-1") && Visible("m-chapelle-2"));

        Tap(lPois.GetChild(1));
        // The URL runs through m-liste, though the navigation at 782 named only "m-circuit".
        Assert.Equal("/m-liste/m-circuit/m-chapelle-2", Menus.CurrentUrl);
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void SwitchApplication_ReloadsConfigurationStylesAndData_AndStartsAgainWithTheWorldKept()
    {
        Wake();
        TestProgram.NavigateTo("m-liste");
        ((RectTransform)Open<SimpleListMenu>().transform.Find("List/Content")).anchoredPosition = new Vector2(0, 200);
        TestProgram.NavigateTo("/");
        DataNode lOldNode = DataManager.GetInstance().GetNode("m-lac");
        IWorldManager lWorld = BaseApplication.GetInstance().WorldMng;

        string lConfig = Path.Combine(TestProgram.Root, "menus-config.json"), lStyles = Path.Combine(TestProgram.Root, "menus-styles.json");
        // Copies of the default configuration and styles, with the timeout raised to 90 and one
        // colour replaced by #102030FF, whose full alpha matches the opaque colour that Hex gives
        // at 816.
        File.WriteAllText(lConfig, File.ReadAllText(Path.Combine(TestProgram.StreamingAssets, "config", "config.json")).Replace("\"timeout\": 60", "\"timeout\": 90"));
        File.WriteAllText(lStyles, File.ReadAllText(Path.Combine(TestProgram.StreamingAssets, "styles", "base.json")).Replace("\"#FFFFFFE6\"", "\"#102030FF\""));
        try
        {
            // The world manager must be the same instance while the data nodes are new ones. The
            // limit of 120 bounds the wait for loading.
            Assert.Contains(TestProgram.cLoaded, TestProgram.RunUntilLoaded(() => BaseApplication.GetInstance().SwitchApplication(lConfig, lStyles), 120));
            Assert.Equal(90, ConfigurationManager.Timeout);
            Assert.Same(lWorld, BaseApplication.GetInstance().WorldMng);
            Assert.NotSame(lOldNode, DataManager.GetInstance().GetNode("m-lac"));

            // The list with the new style, its items built again, its position forgotten
            Wake();
            TestProgram.NavigateTo("m-liste");
            Transform lList = Open<SimpleListMenu>().transform;
            Assert.Equal(Hex("#102030"), lList.GetComponent<Image>().color);
            Assert.Equal(Vector2.zero, ((RectTransform)lList.Find("List/Content")).anchoredPosition);
            Assert.Equal("Le lac Vert", TextOf(Item(lList.Find("List/Content"), "m-lac"), "ItemName"));
            TestProgram.NavigateTo("/");
        }
        finally
        {
            // Switches back to the default files even when an assert above fails. The check at 825
            // confirms the timeout is back to 60.
            Assert.Contains(TestProgram.cLoaded, TestProgram.RunUntilLoaded(() => BaseApplication.GetInstance().SwitchApplication("", ""), 120));
        }
        Assert.Equal(60, ConfigurationManager.Timeout);
    }

    [Fact]
    public void FicheRando_MissingFieldsHideTheirBlocks_TheTrackGivesDistanceAndElevation_DefaultsApply()
    {
        Wake();
        TestProgram.NavigateTo("m-col");
        Transform lCard = Open<FicheRando>().transform;
        // Every block whose field m-col lacks must be hidden.
        foreach (string lBlock in new[] { "DescriptionBloc", "FirstLine/BalisageBloc", "FirstLine/DifficultyBloc", "FirstLine/TypeTrajet_ImageAndTextEntry",
            "FirstLine/TypeCyclo_ImageAndTextEntry", "InfosRandoBloc/Duration", "Infos/TitleAndTextBloc_Departure", "Infos/TitleAndTextBloc_City",
            "Infos/TitleAndTextBloc_Topo", "ImageAndTextGridBloc", "ImageViewer" })
        {
            Assert.False(Shown(lCard, lBlock), lBlock);
        }
        // Without figures in the content, the distance and the elevation come from the track.
        Assert.Equal("3,2", TextOf(lCard, "InfosRandoBloc/Distance/Value"));
        Assert.Equal("150m", TextOf(lCard, "InfosRandoBloc/Elevation/Value"));
        // One image: the photo, at the card's width
        Assert.True(Shown(lCard, "Photo"));
        // With a single image the card shows the photo, 250 high, and hides the viewer.
        Assert.Equal(250, lCard.Find("Photo").GetComponent<LayoutElement>().preferredHeight);

        // The circuit: a given maximum difficulty, "Boucle", a bike type other than VTT, an unknown markup colour, no image
        TestProgram.NavigateTo("m-circuit");
        lCard = Open<FicheCircuit>().transform.Find("FirstLine");
        // Five icons with four lit, against four icons for m-lac, so the circuit's data gives its
        // own maximum difficulty.
        Assert.Equal(new[] { "notation_on", "notation_on", "notation_on", "notation_on", "notation_off" },
            lCard.Find("DifficultyBloc/Icons").Cast<Transform>().Select(t => t.GetComponent<Image>().sprite.name));
        Assert.Equal("Boucle", TextOf(lCard, "TypeTrajet_ImageAndTextEntry/Text"));
        Assert.Same(Art("Fiche/boucle"), SpriteOf(lCard, "TypeTrajet_ImageAndTextEntry/Image"));
        Assert.Equal("Cyclo", TextOf(lCard, "TypeCyclo_ImageAndTextEntry/Text"));
        // An unknown markup colour leaves the background white, with the generic markup sprite.
        Assert.Equal(Color.white, ColorOf(lCard, "BalisageBloc/IconBackground"));
        Assert.Same(Art("Fiche/balisage"), SpriteOf(lCard, "BalisageBloc/IconBackground"));
        Assert.False(Shown(lCard.parent, "Photo") || Shown(lCard.parent, "ImageViewer"));
        TestProgram.NavigateTo("/");
    }
}
