/*
 * Builds the Jalrobex menu screen from a prefab under the main canvas, fills the home page with
 * one entry per top-level data node, and moves by URL between that home page and a single open
 * menu. Setup must run first, since every other method reads the view fields it fills. All
 * navigation goes through Open: "/" or an empty URL shows the home page and clears the history,
 * while any other URL closes the current menu and builds the node's menu in Content. Back pops the
 * history stack. The season button only changes Season.selectedSeason and the world mode, and
 * Update repaints whenever the painted season differs from it, including when another script
 * changed it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gestionnaire de menus du template Jalrobex : page d'accueil des menus principaux,
/// en-tête avec les boutons accueil et retour, bascule été / hiver.
/// </summary>
public class JalrobexMenu : MenuManager
{
    private Style mStyle;
    private GameObject mHome;
    private Transform mHomeMenus;
    private GameObject mHeader;
    private Transform mContent;
    private Transform mSeasonSwitch;

    /// <summary>
    /// Home entries built by UpdateLanguage; they are destroyed and rebuilt on each call so their
    /// labels follow the current language.
    /// </summary>
    private List<IMenu<InfosEnum, InfosEnum>> mHomeItems = new List<IMenu<InfosEnum, InfosEnum>>();
    private IMenu<InfosEnum, InfosEnum> mOpenMenu;
    /// <summary>
    /// URLs to return to, used as a stack: the last element is the page shown just before the
    /// current one.
    /// </summary>
    private List<string> mHistory = new List<string>();
    /// <summary>
    /// Season the switch, header and logo were last painted for; Update compares it with
    /// Season.selectedSeason.
    /// </summary>
    private SeasonEnum mShownSeason;

    public override void Setup()
    {
        mStyle = Style.GetStyle("JalrobexMenu");

        GameObject lView = Instantiate(Resources.Load<GameObject>("JalrobexMenu"));
        lView.name = "JalrobexMenu";
        lView.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform, false);

        mHome = lView.transform.Find("Home").gameObject;
        mHomeMenus = lView.transform.Find("Home/Menus");
        mHeader = lView.transform.Find("Header").gameObject;
        mContent = lView.transform.Find("Content");
        mSeasonSwitch = lView.transform.Find("SeasonSwitch");

        lView.transform.Find("Header/HomeButton").GetComponent<Button>().onClick.AddListener(() => NavigateTo("/"));
        lView.transform.Find("Header/BackButton").GetComponent<Button>().onClick.AddListener(Back);
        mSeasonSwitch.GetComponent<Button>().onClick.AddListener(SwitchSeason);

        // Habillage
        mHome.GetComponent<Image>().color = mStyle.GetColor(JalrobexMenuStyle.HomeBackgroundColor);
        mHeader.GetComponent<Image>().color = mStyle.GetColor(JalrobexMenuStyle.header_bgColor);
        RectTransform lHeaderRt = mHeader.GetComponent<RectTransform>();
        // Only the height comes from the style; the width keeps the prefab's value.
        lHeaderRt.sizeDelta = new Vector2(lHeaderRt.sizeDelta.x, mStyle.GetInteger(JalrobexMenuStyle.headerHeight));
        DressButton(lView.transform.Find("Header/HomeButton"), JalrobexMenuStyle.home, JalrobexMenuStyle.homeColor);
        DressButton(lView.transform.Find("Header/BackButton"), JalrobexMenuStyle.back, JalrobexMenuStyle.backColor);
        DressSeason();

        // The home list is built here, before the first NavigateTo shows the home page and sets
        // CurrentUrl to "/".
        UpdateLanguage();
        NavigateTo("/");
    }

    public override void NavigateTo(string url)
    {
        Open(url, true);
    }

    public override void UpdateLanguage()
    {
        mSeasonSwitch.Find("Summer").GetComponent<Text>().text = LanguageManager.GetValue("Jalrobex_Summer");
        mSeasonSwitch.Find("Winter").GetComponent<Text>().text = LanguageManager.GetValue("Jalrobex_Winter");

        // Page d'accueil : les menus principaux (url d'un seul segment), dans l'ordre des données
        for (int i = 0; i < mHomeItems.Count; i++)
        {
            Destroy(mHomeItems[i].RectTr.gameObject);
        }
        mHomeItems.Clear();

        float lTop = 0;
        foreach (DataNode lNode in DataManager.GetInstance().GetAllNode())
        {
            // Keeps URLs whose only '/' is the first character: "/ski" gives 0 and is kept, while
            // "/ski/pistes" gives 4 and "ski" gives -1, so both are skipped. The second test keeps
            // only the node that GetNode returns for that URL, so a URL shared by several nodes
            // gives one entry.
            if (lNode.Url.LastIndexOf('/') != 0 || DataManager.GetInstance().GetNode(lNode.Url) != lNode)
            {
                continue;
            }

            var lItem = CreateFirstMenu(lNode, mHomeMenus, lNode.Behaviour.MenuItemTemplate, lNode.Behaviour.MenuItemStyle);
            if (lItem != null)
            {
                lItem.RectTr.localScale = Vector3.one;
                // Entries are stacked downward by their summed heights: with heights 80 and 60,
                // they sit at y 0 and -80, and a third would sit at -140.
                lItem.RectTr.anchoredPosition = new Vector2(0, -lTop);
                lTop += lItem.RectTr.rect.height;
                mHomeItems.Add(lItem);
                Debug.Log("Menu d'accueil : " + lNode.Name + " (" + lNode.Url + ")");
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (mSeasonSwitch != null && mShownSeason != Season.selectedSeason)
        {
            DressSeason();
        }
    }

    private void Open(string pUrl, bool pKeepHistory)
    {
        if (string.IsNullOrEmpty(pUrl) || pUrl == "/")
        {
            CloseMenu();
            mHistory.Clear();
            CurrentUrl = "/";
            mHome.SetActive(true);
            mHeader.SetActive(false);
            return;
        }

        // An unknown URL only logs, so the current menu, the history and CurrentUrl stay as they
        // were.
        DataNode lNode = DataManager.GetInstance().GetNode(pUrl);
        if (lNode == null)
        {
            Debug.LogWarning("Pas de menu pour : " + pUrl);
            return;
        }

        CloseMenu();
        // If CreateMenu returns null, Content stays empty, but the header is still shown and the
        // URL is still recorded below.
        mOpenMenu = CreateMenu(lNode, mContent);
        if (mOpenMenu != null)
        {
            StartCoroutine(mOpenMenu.OnOpen());
        }

        // Back passes false so the URL it just popped is not pushed again, and reopening the
        // current URL adds nothing. For example, leaving "/" for "/ski" pushes "/", and Back then
        // pops it and returns home.
        if (pKeepHistory && CurrentUrl != null && CurrentUrl != lNode.Url)
        {
            mHistory.Add(CurrentUrl);
        }
        // The node's own Url is stored rather than pUrl, so history and the duplicate test above
        // compare the node's URLs.
        CurrentUrl = lNode.Url;
        mHome.SetActive(false);
        mHeader.SetActive(true);

        StatisticModule lStats;
        if (BaseApplication.GetModule(out lStats))
        {
            lStats.RegisterConsultation(lNode.Url);
        }
    }

    private void CloseMenu()
    {
        if (mOpenMenu != null)
        {
            // The close coroutine runs on its own after the reference is dropped, so a new menu
            // can open while the old one is still closing.
            StartCoroutine(mOpenMenu.OnClose());
            mOpenMenu = null;
        }
    }

    private void Back()
    {
        // With an empty history, Back returns to the home page.
        string lUrl = "/";
        if (mHistory.Count > 0)
        {
            lUrl = mHistory[mHistory.Count - 1];
            mHistory.RemoveAt(mHistory.Count - 1);
        }
        Open(lUrl, false);
    }

    private void SwitchSeason()
    {
        Season.selectedSeason = Season.selectedSeason == SeasonEnum.WINTER ? SeasonEnum.SUMMER : SeasonEnum.WINTER;
        // Passes mode 3 for winter and 2 otherwise. The repaint does not happen here; it follows
        // on the next Update.
        BaseApplication.GetInstance().WorldMng.SetMode(Season.selectedSeason == SeasonEnum.WINTER ? 3 : 2);
    }

    private void DressButton(Transform pButton, JalrobexMenuStyle pIcon, JalrobexMenuStyle pIconColor)
    {
        pButton.GetComponent<Image>().color = mStyle.GetColor(JalrobexMenuStyle.ButtonsBackgroundColor);
        Image lIcon = pButton.Find("Icon").GetComponent<Image>();
        lIcon.sprite = mStyle.GetSprite(pIcon);
        lIcon.color = mStyle.GetColor(pIconColor);
    }

    // Bascule, en-tête et logo aux couleurs de la saison choisie
    private void DressSeason()
    {
        // Recorded first, so Update stops calling this method once the new season is painted.
        mShownSeason = Season.selectedSeason;
        bool lWinter = mShownSeason == SeasonEnum.WINTER;

        mSeasonSwitch.GetComponent<Image>().color = mStyle.GetColor(lWinter ? JalrobexMenuStyle.toggleBgColor_winter : JalrobexMenuStyle.toggleBgColor_summer);
        mSeasonSwitch.Find("Diamond").GetComponent<Image>().color = mStyle.GetColor(lWinter ? JalrobexMenuStyle.toggleColor_winter : JalrobexMenuStyle.toggleColor_summer);
        mSeasonSwitch.Find("Icon").GetComponent<Image>().sprite = mStyle.GetSprite(lWinter ? JalrobexMenuStyle.toggleImage_winter : JalrobexMenuStyle.toggleImage_summer);
        mSeasonSwitch.Find("Summer").GetComponent<Text>().color = mStyle.GetColor(lWinter ? JalrobexMenuStyle.toggleTextColor_unselected : JalrobexMenuStyle.toggleTextColor_selected);
        mSeasonSwitch.Find("Winter").GetComponent<Text>().color = mStyle.GetColor(lWinter ? JalrobexMenuStyle.toggleTextColor_selected : JalrobexMenuStyle.toggleTextColor_unselected);

        mHeader.GetComponent<Image>().sprite = mStyle.GetSprite(lWinter ? JalrobexMenuStyle.header_winter : JalrobexMenuStyle.header);
        mHome.transform.Find("Logo").GetComponent<Image>().sprite = mStyle.GetSprite(lWinter ? JalrobexMenuStyle.logo_winter : JalrobexMenuStyle.logo);
    }
}
