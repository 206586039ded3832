/*
 * Checks the program's start as TestProgram.Start runs it and the later restarts through
 * SwitchApplication. The first test reads the captured start log: the expected loading steps must
 * appear in order, no exception may be logged, the modules must match a fixed list in order, and
 * the home menu must show the top-level data nodes. The second test restarts the loading, watches
 * the loading screen at one step, then checks that the screen goes and that a tap on the home menu
 * navigates.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start, as the Player runs it: the whole loading sequence, every module, the home page.
/// </summary>
public class StartTests
{
    [Fact]
    public void Start_RunsTheLoadingSequence_SetsUpEveryModule_AndBuildsTheHomePage()
    {
        TestProgram.Start();

        // Each "[Chargement] " line of the log gives one step, its text after the tag trimmed;
        // StartLog holds only what was logged while TestProgram.Start waited for the loading to
        // end.
        string[] lSteps = Regex.Matches(TestProgram.StartLog, @"\[Chargement\] (.*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
        string[] lExpected = { "Démarrage de l'application...", "Chargement du monde ...", "Téléchargement des données...", "Chargement des données ...",
            "Chargement des médias ...", "Chargement du module de vision ...", "BorderingCloudsModule ...", "Chargement des points à visiter ...",
            "Récupération de la météo ...", "Chargement du module de mails...", "PDFModule ...", "Fin du chargement" };
        // lAt walks lExpected as a subsequence: other steps and repeats in between are skipped,
        // but the expected ones must come in this order. Steps A, X, B, A against expected A, B
        // give lAt 2.
        int lAt = 0;
        foreach (string lStep in lSteps)
        {
            if (lAt < lExpected.Length && lStep == lExpected[lAt])
            {
                lAt++;
            }
        }
        Assert.Equal(lExpected.Length, lAt);
        // (?m) makes ^ match at each line start, so any logged line that begins with "Exception: "
        // fails the test.
        Assert.DoesNotMatch("(?m)^Exception: ", TestProgram.StartLog);

        string[] lModules = BaseApplication.GetInstance().GetModules().Select(m => m.GetType().Name).ToArray();
        // Assert.Equal compares the arrays element by element, so both the set and the order of
        // the modules count.
        Assert.Equal(new[] { "BorderingCloudsModule", "POIModule", "TrackModule", "ZoneModule", "Object3DModule", "LandmarkModule", "WeatherModule",
            "SimulationModule", "POVModule", "StatisticModule", "OpenCloseModule", "YouAreHerePOI", "DynamicScreenModule", "CamRotatorModule", "CompassModule",
            "WebcamModule", "DownloadModule", "PDFModule" }, lModules);

        // The home page: one item per top menu of the data, in data order
        Transform lHome = BaseApplication.GetInstance().MainCanvas.transform.Find("JalrobexMenu/Home/Menus");
        // A node whose last '/' is its first character, such as "/map-lieux", is a top menu;
        // "/map-lieux/map-rando" is not.
        string[] lTopMenus = DataManager.GetInstance().GetAllNode().Where(n => n.Url.LastIndexOf('/') == 0).Select(n => n.Name).ToArray();
        Assert.NotEmpty(lTopMenus);
        // Item texts are compared by index with the node names, so both the count and the order
        // must match.
        Assert.Equal(lTopMenus, Enumerable.Range(0, lHome.childCount).Select(i => lHome.GetChild(i).Find("ItemName").GetComponent<UnityEngine.UI.Text>().text).ToArray());
        Assert.True(BaseApplication.GetInstance().WorldMng.IsReady());
        Assert.Equal("/", BaseApplication.GetInstance().MenuMgr.CurrentUrl);
    }

    [Fact]
    public void SwitchApplication_ShowsTheLoadingScreenWithTheStepAndItsBar_ThenRemovesIt()
    {
        // TestProgram.Start returns at once on a started program, so this test reuses the running
        // one.
        TestProgram.Start();
        Transform lScreen = null;
        Assert.Contains(TestProgram.cLoaded, TestProgram.RunUntilLoaded(() =>
        {
            BaseApplication.GetInstance().SwitchApplication("", "");
            // The ?. keeps the condition false while no loading screen exists yet.
            Assert.True(StandIn.RunUntil(() => GameObject.Find("LoadingScreen(Clone)/Background/Info")?.GetComponent<Text>().text == "Récupération de la météo ...", 120));
            lScreen = GameObject.Find("LoadingScreen(Clone)").transform;
            Assert.Equal(0.78f, ((RectTransform)lScreen.Find("Background/MainBack/Bar")).anchorMax.x);
            Assert.False(lScreen.Find("Background/SecondBack").gameObject.activeSelf);
        }, 120));
        // One more frame lets the screen be destroyed; Unity's overloaded == then reports the
        // destroyed object as null.
        StandIn.Step();
        Assert.True(lScreen == null);

        // A tap now reaches the home menu
        TestProgram.Wake();
        TestProgram.Tap(BaseApplication.GetInstance().MainCanvas.transform.Find("JalrobexMenu/Home/Menus").GetChild(0));
        StandIn.Run(1f);
        // The first item shows the first top menu, because the home list follows data order.
        Assert.Equal(DataManager.GetInstance().GetAllNode().First(n => n.Url.LastIndexOf('/') == 0).Url, BaseApplication.GetInstance().MenuMgr.CurrentUrl);
        TestProgram.NavigateTo("/");
    }
}
