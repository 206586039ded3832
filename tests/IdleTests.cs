using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// The idle screen, the camera's rotator strip and compass, the bordering clouds, the you-are-here marker, the mail window's loader and the slideshow thumbnails.
/// </summary>
public class IdleTests
{
    /// <summary>
    /// The idle screen's media (tests/TestData/json-fr/idle.json): image a 4 px wide (2 s), image b 8 px wide (3 s), a video.
    /// </summary>
    public static void PrepareData()
    {
        // Only the widths matter: lShown tells the images apart by texture width, 4 for a and 8
        // for b.
        new System.Drawing.Bitmap(4, 4).Save(Path.Combine(TestProgram.Www, "idle_a.png"), ImageFormat.Png);
        new System.Drawing.Bitmap(8, 4).Save(Path.Combine(TestProgram.Www, "idle_b.png"), ImageFormat.Png);
        File.WriteAllBytes(Path.Combine(TestProgram.Www, "idle_v.mp4"), new byte[64]);
    }

    [Fact]
    public void DynamicScreen_ShowsEachImageForItsTime_PlaysTheVideoToItsEnd_Cycles_AndClosesOnATap()
    {
        TestProgram.Start();
        DynamicScreenModule lScreen = TestProgram.Module<DynamicScreenModule>();
        lScreen.Activate();
        GameObject lCanvas = GameObject.Find("DynamicScreenCanvas(Clone)");
        Image lImage = lCanvas.transform.Find("Background/DisplayImage").GetComponent<Image>();
        VideoPlayer lVideo = lCanvas.transform.Find("Background/DisplayVideo").GetComponent<VideoPlayer>();
        Assert.NotNull(lCanvas.transform.Find("Background/Touch").GetComponent<Image>().sprite);

        // b for 3 s, the video to its end (5 s), a for 2 s, b again, the video again, in a render texture that replaces the first
        System.Func<int> lShown = () => lImage.gameObject.activeSelf ? lImage.sprite.texture.width : 0;
        // The wait is long enough for a whole cycle, so b is found wherever the cycle starts.
        Assert.True(StandIn.RunUntil(() => lShown() == 8, 15));
        Assert.True(StandIn.RunUntil(() => lVideo.isPlaying, 5));
        RenderTexture lFirst = lVideo.targetTexture;
        float lVideoStart = Time.time;
        Assert.True(StandIn.RunUntil(() => lShown() == 4, 10));
        // The video must hold for its full 5 s; the 0.1 s margin covers frame steps.
        Assert.InRange(Time.time - lVideoStart, 4.9f, 5.1f);
        // a appeared when the video ended. 1.9 s later it still shows, and at 2.1 s b has replaced
        // it.
        StandIn.Run(1.9f);
        Assert.Equal(4, lShown());
        StandIn.Run(0.2f);
        Assert.Equal(8, lShown());
        // b has shown for 0.1 s by now. 2.85 s more makes 2.95 s, still under its 3 s, and 0.2 s
        // more (3.15 s) hands over to the video.
        StandIn.Run(2.85f);
        Assert.Equal(8, lShown());
        StandIn.Run(0.2f);
        Assert.Equal(0, lShown());
        Assert.True(lVideo.isPlaying);
        // Unity's == reports a destroyed object as null, so lFirst compares as null once that
        // texture is gone.
        Assert.True(lFirst == null && lVideo.targetTexture != null, "the first render texture is still there");

        // A tap anywhere closes it (MenuManager's timeout opens it again: MenuTests)
        StandIn.SetMouse(new Vector2(960, 540), true);
        // The press and the release fall in separate frames, so the input is seen as a press
        // followed by a release.
        StandIn.Step();
        StandIn.SetMouse(new Vector2(960, 540), false);
        StandIn.Run(0.1f);
        Assert.False(lCanvas.activeSelf);
        Assert.False(lVideo.isPlaying);
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void CamRotator_StripSizedFromTheFieldOfView_ADragTurnsTheCameraScrollsTheStripAndTheCompassNeedle_HiddenOutsideTheBasicMode()
    {
        TestProgram.Start();
        // The idle screen (open after the start) would take the drag
        TestProgram.Module<DynamicScreenModule>().Deactivate();
        CameraManager lCam = BaseApplication.GetInstance().CameraMgr;
        Vector3 lPosition = lCam.transform.position;
        Quaternion lRotation = lCam.transform.rotation;
        RectTransform lStrip = (RectTransform)BaseApplication.GetInstance().MainCanvas.transform.Find("RotatorBg");
        RawImage lImage = lStrip.Find("RotatorImage").GetComponent<RawImage>();

        // 900 px (style) for the horizontal field of view (91.4928° at 60° vertical in 16:9): 360° of the texture
        float l360 = 91.4928f / 360;
        Assert.Equal(900f, lStrip.rect.width, 2);
        // The strip shows l360 ≈ 0.2541 of the texture in 900 px, so the whole texture would be
        // 900 / 0.2541 ≈ 3541 px wide. The height keeps the texture's aspect at that width.
        Assert.Equal(900f / l360 * lImage.texture.height / lImage.texture.width, lStrip.rect.height, 0);
        Assert.Equal(l360, lImage.uvRect.width, 4);

        // Dragging 90 px to the right turns the camera 9.149° to the left
        float lYaw = lCam.transform.eulerAngles.y;
        float lNeedle = BaseApplication.GetInstance().MainCanvas.transform.Find("CompassModule/StaticPart/MobilePart").eulerAngles.z;
        // Two 45 px moves, one frame each, make a 90 px drag from x 960 to 1050. 90 of the strip's
        // 900 px is a tenth of 91.4928°, so 9.14928°.
        StandIn.SetMouse(new Vector2(960, 40), true);
        StandIn.Step();
        StandIn.SetMouse(new Vector2(1005, 40), true);
        StandIn.Step();
        StandIn.SetMouse(new Vector2(1050, 40), true);
        StandIn.Step();
        StandIn.SetMouse(new Vector2(1050, 40), false);
        StandIn.Run(0.1f);
        // (Δ + 540) % 360 − 180 folds the yaw change into the range −180 to 180. A turn across 0°
        // then reads −9.149 rather than 350.851.
        Assert.Equal(-9.14928f, (lCam.transform.eulerAngles.y - lYaw + 540) % 360 - 180, 2);
        // The visible window is centred on the yaw: its left edge sits half a window width before
        // yaw / 360.
        Assert.Equal(-l360 / 2 + lCam.transform.eulerAngles.y / 360, lImage.uvRect.x, 4);

        // The compass (style: 100 px square, 520 px right of the bottom middle): its needle turned by the camera's angle
        RectTransform lCompass = (RectTransform)BaseApplication.GetInstance().MainCanvas.transform.Find("CompassModule/StaticPart");
        Vector3 lCorner = lCompass.TransformPoint(new Vector3(lCompass.rect.x, lCompass.rect.y, 0));
        // The centre at x 960 + 520 = 1480, less half the 100 px side, puts the corner at x 1430.
        Assert.Equal(new Rect(1430, 10, 100, 100), new Rect(lCorner.x, lCorner.y, lCompass.rect.width, lCompass.rect.height));
        Assert.Equal(-9.14928f, (lCompass.Find("MobilePart").eulerAngles.z - lNeedle + 540) % 360 - 180, 2);

        // Each mode or profile change gets a frame before the strip's visibility is read.
        lCam.SetCamMode(CamMode.RotateAround, null);
        StandIn.Step();
        Assert.False(lStrip.gameObject.activeSelf);
        lCam.SetCamMode(CamMode.Basic, null);
        StandIn.Step();
        Assert.True(lStrip.gameObject.activeSelf);
        GameObject lProfile = TestProgram.Module<SimulationModule>().mProfil.gameObject;
        lProfile.SetActive(true);
        StandIn.Step();
        Assert.False(lStrip.gameObject.activeSelf);
        lProfile.SetActive(false);
        StandIn.Step();
        Assert.True(lStrip.gameObject.activeSelf);

        // The camera is put back because other tests compute screen positions from it.
        lCam.transform.position = lPosition;
        lCam.transform.rotation = lRotation;
        TestProgram.NavigateTo("/");
    }

    [Fact]
    public void BorderingClouds_FourBarsAroundTheStyleLimits_OrTheBoundariesFile()
    {
        TestProgram.Start();
        AssertClouds(TestProgram.Module<BorderingCloudsModule>().transform);

        // A style without limits: the boundaries file's (the same 40 km square in the test terrain)
        BorderingCloudsModule lFromFile = new GameObject("IdleClouds").AddComponent<BorderingCloudsModule>();
        lFromFile.StartCoroutine(lFromFile.Setup(Style.CreateStyle(JSON.Parse("{}"), DataManager.GetInstance().GetNode("dynamicScreenData"), "clouds")));
        // Setup is a coroutine; 0.1 s of frames lets it run before the bars are checked.
        StandIn.Run(0.1f);
        AssertClouds(lFromFile.transform);
        // Destroyed so the extra clouds don't stay in the scene for later tests.
        Object.Destroy(lFromFile.gameObject);
    }

    [Fact]
    public void YouAreHere_FacesTheCameraUpright_TheMailWindowsLoaderTurnsBySteps()
    {
        TestProgram.Start();
        // The marker (LookAt with the X axis frozen) turns about its vertical axis towards the camera, which looks down on it
        Transform lMarker = TestProgram.Module<YouAreHerePOI>().transform;
        Vector3 lToCamera = BaseApplication.GetInstance().CameraMgr.transform.position - lMarker.position;
        Assert.Equal(0f, lMarker.eulerAngles.x, 3);
        // X held at 0 keeps the marker upright; only its yaw follows the camera.
        Assert.Equal(Quaternion.LookRotation(lToCamera).eulerAngles.y, lMarker.eulerAngles.y, 2);

        // The mail window's loader, while a mail server that never answers keeps the send going: 45° every 0.5 s
        DownloadModule lMail = TestProgram.Module<DownloadModule>();
        TestProgram.Wake();
        TestProgram.NavigateTo("/dl-fiches/dl-rando");
        // The listener accepts connections but never replies, so the send stays pending and the
        // loader keeps turning.
        TcpListener lSilent = new TcpListener(IPAddress.Loopback, TestProgram.SmtpPort);
        lSilent.Start();
        try
        {
            TestProgram.Tap(lMail.mailButton);
            TestProgram.Tap(lMail.firstValidation);
            float lAngle = lMail.Loader.localEulerAngles.z;
            TestProgram.Tap(lMail.validateButton);
            StandIn.Step();
            Assert.True(lMail.Loader.gameObject.activeInHierarchy);
            // The loader turns −45° (written +315°) at once, then holds until 0.5 s have passed.
            Assert.Equal((lAngle + 315) % 360, lMail.Loader.localEulerAngles.z, 3);
            StandIn.Run(0.4f);
            Assert.Equal((lAngle + 315) % 360, lMail.Loader.localEulerAngles.z, 3);
            // At 0.6 s the second step has come: −90°, written +270°.
            StandIn.Run(0.2f);
            Assert.Equal((lAngle + 270) % 360, lMail.Loader.localEulerAngles.z, 3);
            // Stopping the listener ends the silent server, so the send can end and the final
            // window show.
            lSilent.Stop();
            Assert.True(StandIn.RunUntil(() => lMail.final_Window.gameObject.activeSelf, 60));
            TestProgram.Tap(lMail.finishButton);
            TestProgram.Tap(lMail.backButton);
        }
        finally
        {
            // Also stopped here so the port is released when an assert above throws.
            lSilent.Stop();
            TestProgram.NavigateTo("/");
        }
    }

    [Fact]
    public void SlideshowThumbnail_OpensTheSlideshowAtItsIndex_VideosFirst_AndDressesItsAltText()
    {
        TestProgram.Start();
        HTMLCreator lPage = UI("IdlePage", null).gameObject.AddComponent<HTMLCreator>();
        lPage.nbOfVideos = 2;
        lPage.fullScreenSlideshow = UI("Slideshow", lPage.transform).gameObject.AddComponent<FullScreenSlideshow>();
        for (int i = 0; i < 5; i++)
        {
            UI("Slide", lPage.fullScreenSlideshow.transform);
        }
        // The slideshow starts hidden, so its being active afterwards comes from onClick.
        lPage.fullScreenSlideshow.gameObject.SetActive(false);
        ((RectTransform)lPage.transform).sizeDelta = new Vector2(300, 200);
        FullScreenSlideshowScript lThumb = UI("Thumb", lPage.transform).gameObject.AddComponent<FullScreenSlideshowScript>();
        ((RectTransform)lThumb.transform).sizeDelta = new Vector2(200, 100);
        lThumb.daddy = lPage;
        lThumb.index = 1;
        lThumb.altText = UI("Alt", lThumb.transform).gameObject;
        lThumb.altText.AddComponent<TextMeshProUGUI>();
        lThumb.altBackground = UI("AltBackground", lThumb.transform).gameObject;
        lThumb.altBackground.AddComponent<Image>();

        // An image's index comes after the videos
        lThumb.onClick();
        Assert.True(lPage.fullScreenSlideshow.gameObject.activeSelf);
        // Image index 1 after 2 videos is slide 1 + 2 = 3.
        Assert.True(lPage.fullScreenSlideshow.transform.GetChild(3).gameObject.activeSelf);
        Assert.Equal(1, Active(lPage.fullScreenSlideshow.transform));
        lThumb.isVideo = true;
        lThumb.onClick();
        // A video's index is the slide's own: 1.
        Assert.True(lPage.fullScreenSlideshow.transform.GetChild(1).gameObject.activeSelf);
        Assert.Equal(1, Active(lPage.fullScreenSlideshow.transform));

        // Without a style: alt_text and alt_background; the alt is as wide as the thumbnail in its parent
        lThumb.setAlt("Légende");
        TextMeshProUGUI lText = lThumb.altText.GetComponent<TextMeshProUGUI>();
        Assert.Equal("Légende", lText.text);
        // With no style the alt gets 18 pt text and a black background at 0.6 alpha.
        Assert.Equal(18f, lText.fontSize);
        Assert.Equal(new Color(0, 0, 0, 0.6f), lThumb.altBackground.GetComponent<Image>().color);
        lThumb.setAlt("Autre", Style.CreateStyle(JSON.Parse("{\"_Text_text-color\": \"#FF0000\", \"_ImageContentStyle_blendColor\": \"#0000FF\"}"), DataManager.GetInstance().GetNode("dynamicScreenData"), "alt"));
        Assert.Equal(Color.red, lText.color);
        Assert.Equal(new Color(0, 0, 1, 1), lThumb.altBackground.GetComponent<Image>().color);
        lThumb.setAltSize();
        Assert.Equal(100f - 100f, ((RectTransform)lThumb.altText.transform).sizeDelta.x);
        Assert.Equal(100f - 100f, ((RectTransform)lThumb.altBackground.transform).sizeDelta.x);

        Object.Destroy(lPage.gameObject);
        // Object.Destroy takes effect at the end of the frame; the step lets the page go before
        // the next test.
        StandIn.Step();
    }

    private static RectTransform UI(string pName, Transform pParent)
    {
        RectTransform lRect = new GameObject(pName).AddComponent<RectTransform>();
        lRect.SetParent(pParent);
        return lRect;
    }

    private static int Active(Transform pParent)
    {
        int lCount = 0;
        foreach (Transform lChild in pParent)
        {
            // activeSelf counts each slide's own flag, whatever its parents' state.
            lCount += lChild.gameObject.activeSelf ? 1 : 0;
        }
        return lCount;
    }

    /// <summary>
    /// The test terrain's 40 km square around the kiosk (world 0, 0) at 1 / 128 world unit a metre: 312.5 units a side,
    /// bars 15 units high at the middle of each side, (int)312.5 * 5 particles.
    /// </summary>
    private static void AssertClouds(Transform pClouds)
    {
        float lSide = 40000f / 128;
        // Each bar is centred on its side at ±156.25, 30 units thick across the side and 312.5
        // long along it.
        AssertBar(pClouds.Find("WestClouds"), new Vector3(-lSide / 2, 15, 0), new Vector3(30, 30, lSide));
        AssertBar(pClouds.Find("EastClouds"), new Vector3(lSide / 2, 15, 0), new Vector3(30, 30, lSide));
        AssertBar(pClouds.Find("NorthClouds"), new Vector3(0, 15, lSide / 2), new Vector3(lSide, 30, 30));
        AssertBar(pClouds.Find("SouthClouds"), new Vector3(0, 15, -lSide / 2), new Vector3(lSide, 30, 30));
    }

    private static void AssertBar(Transform pBar, Vector3 pPosition, Vector3 pScale)
    {
        ParticleSystem lClouds = pBar.GetComponent<ParticleSystem>();
        Assert.True(Vector3.Distance(pPosition, pBar.position) < 0.01f, pBar.name + " at " + pBar.position);
        Assert.True(Vector3.Distance(pScale, lClouds.shape.scale) < 0.01f, pBar.name + " scale " + lClouds.shape.scale);
        // (int)312.5 * 5 = 312 * 5 = 1560 particles.
        Assert.Equal(1560, lClouds.main.maxParticles);
    }
}
