using UnityEngine;
using Xunit;

/// <summary>
/// Taps on the map (TouchManager, MenuManager.OnTouchClick) on the objects of tests/TestData/json-fr/map.json:
/// the hike's track runs east then north from Lambert (1003000, 6539400), the POI map-prive (not selectable) lies on it,
/// the zone is a quadrilateral west of the track, whose corner cuts into the track's box. The taps stay in the band
/// of the screen (y 270 to 430) that no view covers.
/// </summary>
public class MapTapTests
{
    [Fact]
    public void Tap_OnThePoi_NearTheTrack_InTheZone_OrOnEmptyGround_OpensThePoiTheTrackTheZoneOrNothing()
    {
        Open("/map-lieux");
        Assert.Equal("/map-lieux/map-poi", TapAt(OnScreen("map-poi")));
        Open("/map-lieux");
        Assert.Equal("/map-lieux/map-rando", TapAt(At(1004000, 6539400) + new Vector2(0, 10)));
        Open("/map-lieux");
        Assert.Equal("/map-lieux/map-zone", TapAt(At(1002500, 6540500)));
        Open("/map-lieux");
        Assert.Equal("/map-lieux", TapAt(At(1001000, 6540500)));
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Tap_InTheTracksBox_OpensItWithin40PixelsOfItsNearestPointOnly()
    {
        Open("/map-lieux");
        // 20 and 50 px above the line: the nearest points on the track are 27 and 74 px away on screen
        Vector2 lOnTrack = At(1004500, 6539400);
        Assert.Equal("/map-lieux/map-rando", TapAt(lOnTrack + new Vector2(0, 20)));
        Open("/map-lieux");
        Assert.Equal("/map-lieux", TapAt(lOnTrack + new Vector2(0, 50)));
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Tap_FarFromTheTrack_FallsBackToTheZoneWhosePolygonHoldsTheTerrainPoint()
    {
        // In the track's box, 1.3 km from its line, inside the zone
        Open("/map-lieux");
        Assert.Equal("/map-lieux/map-zone", TapAt(At(1003200, 6540600)));

        // In the zone's bounding box, outside its polygon
        Open("/map-lieux");
        Assert.Equal("/map-lieux", TapAt(At(1003600, 6539100)));
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void Tap_OpensNothing_OnANotSelectablePointOverTheTrack_AtAnIgnoredPosition_OrOverTheUI()
    {
        // The point wins over the track under it, but it may not be selected
        Open("/map-lieux");
        Assert.Equal("/map-lieux", TapAt(OnScreen("map-prive")));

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
        StandIn.Run(1f);
        return BaseApplication.GetInstance().MenuMgr.CurrentUrl;
    }

    /// <summary>
    /// Screen position of a Lambert 93 position on the terrain.
    /// </summary>
    public static Vector2 At(float pX, float pY)
    {
        BaseApplication lApp = BaseApplication.GetInstance();
        return lApp.CameraMgr.WorldToScreenPoint(lApp.WorldMng.VerticalProjectPositionsOnTerrain(lApp.CoordSystem.GPSToWorld(new GPSCoords(pX, pY))));
    }

    private static Vector2 OnScreen(string pId)
    {
        return BaseApplication.GetInstance().CameraMgr.WorldToScreenPoint(DataManager.GetInstance().GetNode(pId).MapObject.gameObject.transform.position);
    }
}
