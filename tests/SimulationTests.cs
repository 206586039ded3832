using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The trail simulation on the hike map-rando of tests/TestData/json-fr/map.json: 3 km east, then 2.1 km north.
/// The walker goes 80 m/s at x1 (1.6 m per frame).
/// </summary>
public class SimulationTests
{
    [Fact]
    public void Play_AlignsTheCamera_WalksAlongTheTrack_PauseHoldsTheWalker_TheSliderScrubs_AndTheEndPutsBackTheWalkerAndTheCamera()
    {
        MapTapTests.Open("/map-lieux/map-rando");
        SimulationModule lSimu = TestProgram.Module<SimulationModule>();
        ProfilElevationScript lProfil = lSimu.mProfil;
        CameraManager lCam = BaseApplication.GetInstance().CameraMgr;
        float lScale = BaseApplication.GetInstance().CoordSystem.Scale;
        List<Vector3> lTrack = ((Track)DataManager.GetInstance().GetNode("map-rando").MapObject).Points;
        Vector3 lCamPosition = lCam.GetPos();
        Quaternion lCamRotation = lCam.GetRot();
        Assert.True(lProfil.gameObject.activeSelf);

        // Play: the camera goes behind the start, looking along the first segment (east), then the walker sets off
        Tap(lProfil.simuButtons.playButton);
        Assert.True(StandIn.RunUntil(() => lSimu.isPlaying, 5));
        // This is the cosine between the camera's horizontal heading and east. A value of 0.99 or
        // more keeps the heading within about 8° of the first segment.
        Assert.InRange(lCam.transform.forward.x / new Vector2(lCam.transform.forward.x, lCam.transform.forward.z).magnitude, 0.99f, 1f);
        // The start has to be ahead of the camera, so the camera stands west of it.
        Assert.True(lCam.GetPos().x < lTrack[0].x);
        float lCamX = lCam.GetPos().x;
        StandIn.Run(2f);
        Vector3 lWalker = lSimu.walker.position;
        // The first segment runs due east, so the walker's z stays on the start's z.
        Assert.Equal(lTrack[0].z, lWalker.z, 3);
        // Two seconds at 80 m/s is 160 m, or 100 frames of 1.6 m. The extra 10 m allows a few
        // frames between the play and the timing.
        Assert.InRange((lWalker.x - lTrack[0].x) / lScale, 160f, 170f);
        Assert.True(lCam.GetPos().x > lCamX);
        // The distance covered so far is the x offset from the start, converted to metres.
        AssertLabels(lProfil, lWalker, (lWalker.x - lTrack[0].x) / lScale);

        // Pause: the walker holds, the camera turns around it
        Tap(lProfil.simuButtons.pauseButton);
        Vector3 lHeld = lSimu.walker.position;
        Vector3 lCamPaused = lCam.GetPos();
        StandIn.Run(1f);
        Assert.Equal(lHeld, lSimu.walker.position);
        Assert.Equal(CamMode.RotateAround, lCam.Mode);
        // Over one second the camera has to move visibly.
        Assert.True(Vector3.Distance(lCamPaused, lCam.GetPos()) > 0.1f);
        // Orbiting keeps the camera's horizontal distance to the held walker.
        Assert.Equal(Flat(lCamPaused - lHeld).magnitude, Flat(lCam.GetPos() - lHeld).magnitude, 2);

        // Scrubbing: a press at 80 % of the slider puts the walker 4.08 km along, 1080 m up the north leg
        RectTransform lSlider = (RectTransform)lProfil.sliderScript.transform;
        // The track is 3 + 2.1 = 5.1 km long, and 0.8 × 5.1 = 4.08 km. That is past the 3 km
        // corner at lTrack[1], 1080 m up the north leg. The press is at mid-height so it lands on
        // the slider.
        Vector2 lAt = lSlider.TransformPoint(new Vector3(lSlider.rect.x + 0.8f * lSlider.rect.width, lSlider.rect.y + 0.5f * lSlider.rect.height, 0));
        StandIn.SetMouse(lAt, true);
        // The slider gets two frames at 1.6 m each to move the walker.
        StandIn.Run(0.04f);
        lWalker = lSimu.walker.position;
        Assert.Equal(lTrack[1].x, lWalker.x, 3);
        Assert.Equal(1080, (lWalker.z - lTrack[1].z) / lScale, 0);
        AssertLabels(lProfil, lWalker, 4080);
        StandIn.SetMouse(lAt, false);
        // The mouse is released for a frame so the next tap starts from an unpressed state.
        StandIn.Step();

        // Play again at x16 (25.6 m per frame) to the end of the track
        Tap(lProfil.simuButtons.playButton);
        // Four taps go x1 → x2 → x4 → x8 → x16. The 1020 m left take about 40 frames at 25.6 m,
        // well within the 5 s.
        for (int i = 0; i < 4; i++)
        {
            Tap(lProfil.SpeedButton);
        }

        // The end of the track: the walker goes, the camera comes back where it was
        Assert.True(StandIn.RunUntil(() => !lSimu.isPlaying, 5));
        Assert.True(StandIn.RunUntil(() => lCam.Mode == CamMode.Basic, 5));
        // Unity's == also reports a destroyed object as null, which Assert.Null would not.
        Assert.True(lSimu.walker == null);
        Assert.True(Vector3.Distance(lCamPosition, lCam.GetPos()) < 0.01f);
        // The forward vectors are compared, since two quaternions can give the same orientation.
        Assert.True(Vector3.Distance(lCamRotation * Vector3.forward, lCam.transform.forward) < 0.001f);
        Assert.True(lProfil.simuButtons.playButton.gameObject.activeSelf && !lProfil.simuButtons.stopButton.gameObject.activeSelf);
        string lStats = Path.Combine(TestProgram.Root, "Stats", "stats_" + TestProgram.Today + ".txt");
        // The stats file is named by today's date. Its last line has to be this card's simulation
        // entry.
        Assert.EndsWith(";/map-lieux/map-rando;simulation;Le tour du plateau", File.ReadAllLines(lStats).Last());

        // Leaving the card unsets the track
        TestProgram.NavigateTo("/");
        Assert.False(lProfil.gameObject.activeInHierarchy);
        Assert.False(DataManager.GetInstance().GetNode("map-rando").MapObject.gameObject.activeSelf);
    }

    [Fact]
    public void SpeedButton_DoublesTheProgressPerFrame_UpToX16_ThenBackToX1_AndStopPutsBackTheCamera()
    {
        MapTapTests.Open("/map-lieux/map-rando");
        SimulationModule lSimu = TestProgram.Module<SimulationModule>();
        ProfilElevationScript lProfil = lSimu.mProfil;
        CameraManager lCam = BaseApplication.GetInstance().CameraMgr;
        Vector3 lCamPosition = lCam.GetPos();
        Text lSpeed = lProfil.SpeedButton.GetComponentInChildren<Text>();
        Tap(lProfil.simuButtons.playButton);
        Assert.True(StandIn.RunUntil(() => lSimu.isPlaying, 5));

        float lX1 = StepLength(lSimu);
        Assert.Equal(1.6f, lX1 / BaseApplication.GetInstance().CoordSystem.Scale, 2);
        // After x16 the next tap wraps back to x1.
        foreach (int lFactor in new[] { 2, 4, 8, 16, 1 })
        {
            Tap(lProfil.SpeedButton);
            Assert.Equal("x " + lFactor, lSpeed.text);
            // Each factor multiplies the x1 step exactly.
            Assert.Equal(lX1 * lFactor, StepLength(lSimu), 4);
        }

        Tap(lProfil.simuButtons.stopButton);
        Assert.True(StandIn.RunUntil(() => lCam.Mode == CamMode.Basic, 5));
        Assert.False(lSimu.isPlaying);
        Assert.True(Vector3.Distance(lCamPosition, lCam.GetPos()) < 0.01f);
        TestProgram.NavigateTo("/");
    }

    private static void Tap(Button pButton)
    {
        TestProgram.TapAt(pButton.transform.position);
    }

    /// <summary>
    /// The walker's move over one frame, one frame after the last tap.
    /// </summary>
    private static float StepLength(SimulationModule pSimu)
    {
        // This frame is skipped so a speed change from the last tap has taken effect before
        // measuring.
        StandIn.Step();
        Vector3 lFrom = pSimu.walker.position;
        StandIn.Step();
        return Vector3.Distance(lFrom, pSimu.walker.position);
    }

    /// <summary>
    /// The altitude (m) under the walker, and the distance covered (km) within its rounding and a frame's step (the label is a frame ahead).
    /// </summary>
    private static void AssertLabels(ProfilElevationScript pProfil, Vector3 pWalker, float pCoveredMetres)
    {
        float lScale = BaseApplication.GetInstance().CoordSystem.Scale;
        // The hike runs on the test terrain's plateau
        Assert.Equal(TestTerrain.PlateauAltitude, pWalker.y / lScale, 2);
        Assert.Equal(TestTerrain.PlateauAltitude + "m", pProfil.sliderScript.transform.Find("Altitude").GetComponent<Text>().text);
        string lDistance = pProfil.sliderScript.transform.Find("Distance").GetComponent<Text>().text;
        Assert.EndsWith(" Km", lDistance);
        // A tolerance of ±0.08 km covers the label's rounding and the frame it runs ahead.
        Assert.InRange(float.Parse(lDistance.Replace(" Km", "")), pCoveredMetres / 1000 - 0.08f, pCoveredMetres / 1000 + 0.08f);
    }

    /// <summary>
    /// Dropping y keeps horizontal distances only.
    /// </summary>
    private static Vector2 Flat(Vector3 pVector)
    {
        return new Vector2(pVector.x, pVector.z);
    }
}
