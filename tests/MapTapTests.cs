using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Taps on the map (TouchManager, MenuManager.OnTouchClick) on the objects of tests/TestData/json-fr/map.json:
/// the hike's track runs east then north from Lambert (1003000, 6539400), the POI map-prive (not selectable) lies on it,
/// the zone is a quadrilateral west of the track, whose corner cuts into the track's box, the POI map-meteo lies far to the
/// north-east. The taps stay in the band of the screen (y 250 to 450) that no view covers, but for the weather view's.
/// </summary>
public class MapTapTests
{
    [Fact]
    public void Tap_OnThePoi_NearTheTrack_InTheZone_OrOnEmptyGround_OpensThePoiTheTrackTheZoneOrNothing()
    {
        Open("/map-lieux");
        Assert.Equal("/map-lieux/map-poi", TapAt(OnScreen("map-poi")));
        Open("/map-lieux");
        Assert.Equal("/map-lieux/map-zone", TapAt(At(1002500, 6540500)));
        Open("/map-lieux");
        Assert.Equal("/map-lieux", TapAt(At(1001000, 6540500)));
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Tap_OnEitherSideOfEachLeg_OpensTheTrackWithin40PixelsOfItsNearestPointOnly()
    {
        // The middle of each leg and the way across it: the outer sides (south, east) lie outside the box of the track's points
        Vector2[] lLegs = { new Vector2(1004000, 6539400), new Vector2(1006000, 6540450) };
        // The first leg runs east, so across is north; the second runs north, so across is east.
        Vector2[] lAcross = { new Vector2(0, 1), new Vector2(1, 0) };
        for (int i = 0; i < lLegs.Length; i++)
        {
            foreach (int lSide in new[] { 1, -1 })
            {
                Open("/map-lieux");
                // 30 px is within the 40 px reach and opens the track; 50 px is beyond it and
                // opens nothing.
                Assert.Equal("/map-lieux/map-rando", TapAt(Beside(lLegs[i], lAcross[i] * lSide, 30)));
                Open("/map-lieux");
                Assert.Equal("/map-lieux", TapAt(Beside(lLegs[i], lAcross[i] * lSide, 50)));
            }
        }
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Tap_BesideTheSmallWeatherView_ReachesTheMap_OnItOpensTheFullView()
    {
        // map-meteo lies where the weather's full view (hidden) would be
        Open("/map-lieux");
        RectTransform lWeather = (RectTransform)BaseApplication.GetInstance().MainCanvas.transform.Find("Jalrobex_Weather");
        RectTransform lFull = (RectTransform)lWeather.Find("FullInfos");
        // The full view is hidden, so its rectangle over map-meteo doesn't catch the tap.
        Assert.True(lFull.rect.Contains(lFull.InverseTransformPoint(OnScreen("map-meteo"))));
        Assert.Equal("/map-lieux/map-meteo", TapAt(OnScreen("map-meteo")));

        TestProgram.Tap(lWeather);
        StandIn.Run(0.5f);
        Assert.Equal(lFull.sizeDelta, lWeather.sizeDelta);
        TestProgram.Tap(lWeather);
        StandIn.Run(0.5f);
        // Back at its small size, 300 by 120.
        Assert.Equal(new Vector2(300, 120), lWeather.sizeDelta);
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Tap_FarFromTheTrack_FallsBackToTheZoneWhosePolygonHoldsTheTerrainPoint()
    {
        // In the track's box, 1.3 km from its line, inside the zone
        Open("/map-lieux");
        Assert.Equal("/map-lieux/map-zone", TapAt(At(1003200, 6540600)));
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Tap_OpensNothing_OnANotSelectablePointOverTheTrack_NearATrackWithoutData_AtAnIgnoredPosition_OrOverTheUI()
    {
        // The point wins over the track under it, but it may not be selected
        Open("/map-lieux");
        Assert.Equal("/map-lieux", TapAt(OnScreen("map-prive")));

        // A track without data, which MenuManager takes as selectable: nothing to open, and nothing thrown
        MapObject lTrack = DataManager.GetInstance().GetNode("map-rando").MapObject;
        TextWriter lConsole = Console.Out;
        StringWriter lLog = new StringWriter();
        // The node is put back in finally so a failing assert doesn't leave the track without data
        // for later tests.
        lTrack.Data = null;
        try
        {
            // Console output is captured so a logged exception shows in the check below.
            Console.SetOut(lLog);
            Assert.Equal("/map-lieux", TapAt(Beside(new Vector2(1004000, 6539400), new Vector2(0, 1), 30)));
        }
        finally
        {
            Console.SetOut(lConsole);
            lTrack.Data = DataManager.GetInstance().GetNode("map-rando");
        }
        Assert.DoesNotContain("Exception: ", lLog.ToString());

        // A UI drag asked to ignore this position
        Vector2 lPoi = OnScreen("map-poi");
        BaseApplication.GetInstance().TouchMng.AddIgnoredPosition(lPoi);
        Assert.Equal("/map-lieux", TapAt(lPoi));

        // The hike's elevation profile, at the bottom of the screen, covers the zone's south end
        Open("/map-lieux/map-rando");
        Assert.Equal("/map-lieux/map-rando", TapAt(At(1002300, 6538700)));
        TestProgram.NavigateTo("/");
    }

    /// <summary>
    /// Opens a menu, after a first tap on empty ground that closes the idle screen if it shows.
    /// </summary>
    public static void Open(string pUrl)
    {
        TestProgram.Start();
        TestProgram.TapAt(At(1001000, 6540500));
        TestProgram.NavigateTo(pUrl);
    }

    /// <summary>
    /// Taps, lets the menus open and gives the current URL.
    /// </summary>
    private static string TapAt(Vector2 pPosition)
    {
        TestProgram.TapAt(pPosition);
        // One second lets the menus open before the URL is read.
        StandIn.Run(1f);
        return BaseApplication.GetInstance().MenuMgr.CurrentUrl;
    }

    /// <summary>
    /// Screen position of a Lambert 93 position on the terrain.
    /// </summary>
    public static Vector2 At(float pX, float pY)
    {
        BaseApplication lApp = BaseApplication.GetInstance();
        // Projected to the terrain's height so the screen point lies on the ground the tap will
        // hit.
        return lApp.CameraMgr.WorldToScreenPoint(lApp.WorldMng.VerticalProjectPositionsOnTerrain(lApp.CoordSystem.GPSToWorld(new GPSCoords(pX, pY))));
    }

    /// <summary>
    /// Screen position pPixels from a Lambert 93 point on the terrain, along the Lambert direction pAcross.
    /// </summary>
    private static Vector2 Beside(Vector2 pPoint, Vector2 pAcross, float pPixels)
    {
        float lMetres = 100;
        for (int i = 0; i < 2; i++)
        {
            Vector2 lBeside = pPoint + pAcross * lMetres;
            // Pixels per metre change across the perspective view, so the 100 m guess is rescaled
            // twice by the pixel distance it gave. For example, 100 m at 60 px for a wanted 30 px
            // becomes 50 m.
            lMetres *= pPixels / Vector2.Distance(At(pPoint.x, pPoint.y), At(lBeside.x, lBeside.y));
        }
        return At(pPoint.x + pAcross.x * lMetres, pPoint.y + pAcross.y * lMetres);
    }

    private static Vector2 OnScreen(string pId)
    {
        return BaseApplication.GetInstance().CameraMgr.WorldToScreenPoint(DataManager.GetInstance().GetNode(pId).MapObject.gameObject.transform.position);
    }
}
