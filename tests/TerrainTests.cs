/*
 * Tests the terrain that BaseApplication sets up over the run's test terrain, all in the one
 * running program. The first test places the camera above the middle and waits for the streamed
 * tiles, then checks tile placement and colliders, altitude lookups, the finest tile under a
 * point, the kiosk's world position and the season materials. Others load a configuration with no
 * boundaries file, check the trees and a forest tiling file under two cultures, and fill a
 * standalone cache with one tile more than its slots. Each test that changes the camera, mode,
 * configuration or culture puts it back in a finally block.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SimpleJSON;
using Terrain_AutoDDS;
using UnityEngine;
using Xunit;

/// <summary>
/// The terrain (WorldModule) as BaseApplication sets it up on the run's terrain (tests/TestTerrain.cs):
/// tiles streamed around the viewer, their heightmaps, the coordinates, the seasons, the limits, the trees and the forest's tiling;
/// and the tile cache's texture slots.
/// </summary>
public class TerrainTests
{
    [Fact]
    public void World_StreamsTheTilesAroundTheViewer_AndAnswersAltitudesCoordinatesAndSeasons()
    {
        TestProgram.Start();
        WorldModule lWorld = (WorldModule)BaseApplication.GetInstance().WorldMng;
        ICoordinatesSystem lCoord = BaseApplication.GetInstance().CoordSystem;
        Assert.True(lWorld.IsReady());
        Transform lCamera = BaseApplication.GetInstance().CameraMgr.transform;
        // The saved view is restored in finally, so later tests start from the same camera.
        Vector3 lSavedPos = lCamera.position;
        Quaternion lSavedRot = lCamera.rotation;
        try
        {
            // 900 above the middle, looking down: "0" is near enough (1000) to split, its children (5.5 high) are beyond 800
            lCamera.position = new Vector3(0, 900, 0);
            // Euler(90, 0, 0) pitches the camera to look straight down.
            lCamera.rotation = Quaternion.Euler(90, 0, 0);
            string[] lExpected = { "00", "01", "02", "03" };
            // Streaming takes frames, so frames run for up to 10 s until the sorted active names
            // are exactly the four children; the message lists what was shown on failure.
            Assert.True(StandIn.RunUntil(() => ShownTiles(lWorld).SequenceEqual(lExpected), 10), "shown: " + string.Join(",", ShownTiles(lWorld)));
            // The world's own list of active tiles must agree with the active GameObjects.
            Assert.Equal(lExpected, lWorld.GetActiveTiles().OrderBy(n => n));

            Assert.All(lWorld.GetTiles().Where(t => t.activeSelf), t => Assert.Equal(8, t.layer));
            GameObject lTile = lWorld.GetTiles().First(t => t.name == "02");
            // With scale 250, the collider's 10 by 10 base spans 2500 by 2500 world units centred
            // on (1250, 1250), so the tile covers x 0..2500 and z 0..2500.
            Assert.Equal(new Vector3(1250, 0, 1250), lTile.transform.position);
            Assert.Equal(new Vector3(250, 1, 250), lTile.transform.localScale);
            Assert.Equal(new Vector3(10, 5.5f, 10), lTile.GetComponent<BoxCollider>().size);
            // A centre at half the 5.5 height makes the box stand from 0 up to 5.5 in local units.
            Assert.Equal(new Vector3(0, 2.75f, 0), lTile.GetComponent<BoxCollider>().center);

            // Row 10, column 20 of tile "02" (x 0..2500 west to east, z 2500..0 north to south) is 10 * 10 + 20 = 120 m
            Vector3 lPoint = new Vector3(2500f * 20.3f / 64f, 0, 2500f * (64f - 10.3f) / 64f);
            Assert.Equal("02", lWorld.GetTileNameUnder(lPoint));
            Assert.Equal(120f, lWorld.GetTerrainAltitudeUnder(lPoint) / lCoord.Scale, 3);
            // 10 units above a ground of 120 m, the height from ground is 10 minus 120 m in world
            // units, that is 120 * Scale.
            Assert.Equal(10f - 120f * lCoord.Scale, lWorld.GetAltitudeFromGround(lPoint + Vector3.up * 10f), 3);
            TileNameAndUV lFinest = lWorld.GetFinestTileNameAndUVUnder(lPoint);
            // The finest tile's name starts with "02", the name of the shown tile under the point.
            Assert.Equal("020212100300", lFinest.name);
            Assert.Equal(0.8f, lFinest.uv[0], 3);
            Assert.Equal(0.2f, lFinest.uv[1], 3);

            // The kiosk is the middle of the world
            Assert.Equal(new Vector3(0, 1, 0), lCoord.GPSToWorld(new GPSCoords(1000000, 128, 6543000)));

            lWorld.SetMode(2);
            // Assert.Same requires the very material object on every tile, shown or hidden.
            Assert.All(lWorld.GetTiles(), t => Assert.Same(lWorld.summerMat, t.GetComponent<MeshRenderer>().material));
            lWorld.SetMode(3);
            Assert.All(lWorld.GetTiles(), t => Assert.Same(lWorld.winterMat, t.GetComponent<MeshRenderer>().material));
        }
        finally
        {
            // Mode 3 goes with the winter season and 2 with any other, as the asserts above pair
            // them with the materials.
            lWorld.SetMode(Season.selectedSeason == SeasonEnum.WINTER ? 3 : 2);
            lCamera.position = lSavedPos;
            lCamera.rotation = lSavedRot;
            // A second of frames lets the tiles stream back around the restored view.
            StandIn.Run(1f);
        }
    }

    [Fact]
    public void World_WithoutBoundariesFile_TakesTheConfiguredOffsetAndLimits()
    {
        TestProgram.Start();
        WorldModule lWorld = (WorldModule)BaseApplication.GetInstance().WorldMng;

        // A configuration whose terrain starts 12800 m further east than the boundaries file says
        string lConfigPath = Path.Combine(TestProgram.Root, "terrain-config.json");
        JSONNode lConfig = JSON.Parse(File.ReadAllText(Path.Combine(TestProgram.StreamingAssets, "config", "config.json")));
        lConfig["offset"][0] = 692800;
        lConfig["terrain_limits"] = JSON.Parse("[-50, 60, -70, 80]");
        // The copy goes to the run's folder, so the shipped config.json is left unchanged.
        File.WriteAllText(lConfigPath, lConfig.ToString());
        try
        {
            ConfigurationManager.ChangeConfiguration(lConfigPath);
            // The path names a file that is never written, so the offset and limits come from the
            // configuration just loaded.
            lWorld.SetLimits(WorldModule.ReadTerrainBoundariesData(Path.Combine(TestProgram.Root, "no-boundaries.txt")));
            Assert.Equal(new Vector2(-1012800, -6543000), lWorld.Offset);
            // Both materials receive the configured limits as _Limits, unchanged and in the same
            // order.
            Assert.Equal(new Vector4(-50, 60, -70, 80), lWorld.summerMat.GetVector("_Limits"));
            Assert.Equal(new Vector4(-50, 60, -70, 80), lWorld.winterMat.GetVector("_Limits"));
        }
        finally
        {
            // An empty path goes back to the shipped configuration, and rereading its boundaries
            // file restores the offset and limits; the asserts after finally run only when the try
            // block passed.
            ConfigurationManager.ChangeConfiguration("");
            lWorld.SetLimits(WorldModule.ReadTerrainBoundariesData(ConfigurationManager.boundariesFilePath));
        }
        // The boundaries file: 980000..1020000 x 6523000..6563000 around the kiosk at (1000000, 6543000)
        Assert.Equal(new Vector2(-1000000, -6543000), lWorld.Offset);
        Assert.Equal(new Vector4(-156.25f, 156.25f, -156.25f, 156.25f), lWorld.summerMat.GetVector("_Limits"));
    }

    [Fact]
    public void World_OnAForestTerrain_TakesTheStyleTreesForBothSeasons()
    {
        TestProgram.Start();
        WorldModule lWorld = (WorldModule)BaseApplication.GetInstance().WorldMng;
        Style lStyle = Style.GetStyle("WorldModule");
        Assert.Same(Resources.Load<Texture2D>(lStyle.GetString(WorldModuleStyle.tree_summer)), lWorld.summerMat.GetTexture("_Tree"));
        Assert.Same(Resources.Load<Texture2D>(lStyle.GetString(WorldModuleStyle.tree_winter)), lWorld.winterMat.GetTexture("_Tree"));

        // The forest tiling file reads the same with a decimal comma (the kiosks) or a decimal point
        string lForest = Path.Combine(TestProgram.Root, "forest.txt");
        // The y scale uses a comma and the others a point; there is no forest_offset_y line, so
        // the last component is expected to be 0.
        File.WriteAllText(lForest, "forest_scale_x=0.5\nforest_scale_y=1,25\nforest_offset_x=-2.5");
        PropertyInfo lPath = typeof(ConfigurationManager).GetProperty("forestConfigPath");
        // ReadForestConfig is a private instance method, and forestConfigPath a static property,
        // set below with a null target.
        MethodInfo lRead = typeof(WorldModule).GetMethod("ReadForestConfig", BindingFlags.NonPublic | BindingFlags.Instance);
        CultureInfo lCulture = Thread.CurrentThread.CurrentCulture;
        lPath.SetValue(null, lForest);
        try
        {
            foreach (string lName in new[] { "fr-FR", "en-US" })
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(lName);
                // The same file must give the same vector whether the culture's decimal separator
                // is a comma (fr-FR) or a point (en-US).
                Assert.Equal(new Vector4(0.5f, 1.25f, -2.5f, 0), ((ForestConfig)lRead.Invoke(lWorld, null)).m_ScaleOffset);
            }
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = lCulture;
            // Resetting the culture and the path keeps later tests independent of this one.
            lPath.SetValue(null, "");
        }
    }

    [Fact]
    public void Cache_RefusesMoreColourTilesThanItsTextureSlots_AndReturns()
    {
        TestProgram.Start();
        // 511 colour tiles of level 6, one more than the slots 1 to 510
        string lSummary = Path.Combine(TestProgram.Root, "minmax-511.bin");
        List<string> lIds = new List<string>();
        using (BinaryWriter lWriter = new BinaryWriter(File.Create(lSummary)))
        {
            for (uint i = 0; i < 511; i++)
            {
                // Each entry is one 64-bit value: its high word holds 6 in the top byte and i in
                // the low bits, its low word has bit 28 set. For i = 5 the high word is
                // 0x06000005.
                lWriter.Write(((ulong)((6u << 24) | i) << 32) | (1u << 28));
                // The id is "0" followed by the base-4 digits of i taken from bit pairs 8 down to
                // 0, most significant first: i = 5 gives "000011".
                lIds.Add("0" + string.Concat(Enumerable.Range(0, 5).Select(k => (i >> (8 - 2 * k)) & 3)));
            }
        }
        string lTerrain = Path.Combine(TestProgram.StreamingAssets, "terrain");
        WorldCacheManager lCache = new WorldCacheManager(lSummary, "mnt", "rgb", Path.Combine(lTerrain, "nodata.raw"), Path.Combine(lTerrain, "nodata.dds"), "");
        IEnumerator lBuild = lCache.BuildStaticData();
        // BuildStaticData is an iterator, so draining it with MoveNext runs it to the end without
        // frames.
        while (lBuild.MoveNext())
        {
        }
        Assert.Equal(511, lIds.Count(lCache.nodeStaticDataDict.ContainsKey));

        WorldModuleState lState = WorldModuleState.NotInitialized;
        // A background thread joined with a 5 s timeout turns a call that never returns into a
        // failure instead of a hung run.
        Thread lThread = new Thread(() => lState = lCache.PrepareRequests(lIds)) { IsBackground = true };
        lThread.Start();
        Assert.True(lThread.Join(5000), "the requests never end");
        Assert.Equal(WorldModuleState.CacheSizeError, lState);
        // 510 tiles, the size of the slots, are accepted.
        Assert.Equal(WorldModuleState.ReadyToRequest, lCache.PrepareRequests(lIds.GetRange(0, 510)));
    }

    private static string[] ShownTiles(WorldModule pWorld)
    {
        // Names are sorted so the comparison with the expected list doesn't depend on tile order.
        return pWorld.GetTiles().Where(t => t.activeSelf).Select(t => t.name).OrderBy(n => n).ToArray();
    }
}
