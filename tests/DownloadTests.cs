/*
 * Exercises the downloads done at start and the download card module, against files served by the
 * test program's web server and a local SMTP server. PrepareData writes the served data, a video
 * file, a wide PNG and a two-page PDF, plus an older data file. The tests then check several
 * things: the data of the day replaces the old file, a second language loads from the second of
 * its URLs, and media are shrunk, converted and fetched once. They also check that a card's QR
 * codes, mail and statistics line come out right, including when the mail connection is refused.
 */
using static TestProgram;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimpleJSON;
using UnityEngine;
using Image = System.Drawing.Image;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

/// <summary>
/// The downloads of the start (data, media), a card's QR codes and mail, the statistics file.
/// The data of this area is served as data.json, so the start downloads it.
/// </summary>
public class DownloadTests
{
    /// <summary>
    /// Path of the dl-rando card under the dl-fiches menu, used both to navigate and as the
    /// expected statistics entry.
    /// </summary>
    private const string cCardUrl = "/dl-fiches/dl-rando";

    /// <summary>
    /// One statistics file per day, named with TestProgram.Today.
    /// </summary>
    private static string StatsFile { get { return Path.Combine(TestProgram.Root, "Stats", "stats_" + TestProgram.Today + ".txt"); } }

    /// <summary>
    /// The data text goes through TestProgram.Served before it is written. big.png is named by
    /// dl-rando and dl-photo, film.mp4 by dl-photo and dl-film, and guide.pdf twice by dl-rando;
    /// missing.png is never written.
    /// </summary>
    public static void PrepareData()
    {
        File.WriteAllText(Path.Combine(TestProgram.Www, "data.json"), TestProgram.Served(@"{ ""menu"": [
            { ""id"": ""dl-fiches"", ""name"": ""Téléchargements"", ""fiches"": [
                { ""id"": ""dl-rando"", ""name"": ""Boucle du lac"", ""behaviour"": { ""main"": { ""template"": ""FicheRando"", ""style"": ""FicheRando"" } },
                  ""content"": { ""id"": ""4021"", ""images"": [""{server}big.png"", ""{server}missing.png""],
                    ""medias"": [{ ""url"": ""{server}guide.pdf"" }], ""pdf"": ""{server}guide.pdf"", ""gpx"": ""{server}trace.gpx"" } },
                { ""id"": ""dl-photo"", ""name"": ""Le lac en photo"", ""content"": { ""images"": [""{server}big.png""], ""video"": ""{server}film.mp4"" } },
                { ""id"": ""dl-film"", ""name"": ""Le lac en film"", ""content"": { ""video"": ""{server}film.mp4"" } },
                { ""id"": ""dl-gpx"", ""name"": ""Tour du col"", ""behaviour"": { ""main"": { ""template"": ""FicheRando"", ""style"": ""FicheRando"" } },
                  ""content"": { ""id"": ""4022"", ""pdf"": """", ""gpx"": ""{server}col.gpx"" } } ] } ] }"));
        // Sixty-four zero bytes are enough, since the VideoPlayer in this run only checks that its
        // file exists and never decodes it.
        File.WriteAllBytes(Path.Combine(TestProgram.Www, "film.mp4"), new byte[64]);
        // Wider than the 2048 pixels the media test expects back, so the shrink is exercised: 100
        // × 2048 / 3000 = 68.27, expected as a height of 68.
        using (Bitmap lBig = new Bitmap(3000, 100))
        {
            lBig.Save(Path.Combine(TestProgram.Www, "big.png"), ImageFormat.Png);
        }
        // Ghostscript writes a PDF of two blank 100-point pages; the media test expects one JPEG
        // per page, guide_01 and guide_02.
        Process.Start(new ProcessStartInfo("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=pdfwrite -o guide.pdf -c \"<</PageSize [100 100]>> setpagedevice showpage showpage\"")
            { WorkingDirectory = TestProgram.Www, UseShellExecute = false }).WaitForExit();

        // Data of an older download, that a download without errors replaces
        Directory.CreateDirectory(Path.Combine(TestProgram.StreamingAssets, "json-fr"));
        // An older data_0.json with a dl-old node, which the first test expects to be deleted and
        // no longer loaded after a download without errors.
        File.WriteAllText(Path.Combine(TestProgram.StreamingAssets, "json-fr", "data_0.json"), @"{ ""menu"": [{ ""id"": ""dl-old"", ""name"": ""Ancien"" }] }");
    }

    [Fact]
    public void DataDownloader_WritesTheDataOfTheDay_AndDeletesTheOlderFiles()
    {
        TestProgram.Start();
        string lDir = Path.Combine(TestProgram.StreamingAssets, "json-fr");
        // The day's file must hold the served text unchanged, under a name prefixed by the date.
        Assert.Equal(File.ReadAllText(Path.Combine(TestProgram.Www, "data.json")), File.ReadAllText(Path.Combine(lDir, TestProgram.Today + "_data_0.json")));
        Assert.False(File.Exists(Path.Combine(lDir, "data_0.json")));
        Assert.Equal("Boucle du lac", DataManager.GetInstance().GetNode(cCardUrl).Name);
        Assert.Null(DataManager.GetInstance().GetNode("dl-old"));
    }

    [Fact]
    public void DataDownloader_AFailingUrl_LeavesTheLaterEnglishDataWrittenAndLoaded_OnANarrowScreen()
    {
        TestProgram.Start();
        // Two menus copy the same card of this second language
        File.WriteAllText(Path.Combine(TestProgram.Www, "data-en.json"), @"{ ""menu"": [{ ""id"": ""dl-en"", ""name"": ""Downloads"", ""fiches"": [{ ""id"": ""en-card"", ""name"": ""Card"" }] },
            { ""id"": ""en-a"", ""fiches"": [{ ""copy_id"": ""en-card"" }] }, { ""id"": ""en-b"", ""fiches"": [{ ""copy_id"": ""en-card"" }] }] }");
        // Starts from the run's own config and changes only the languages, data URLs and
        // resolution. French gets a single missing URL, English a missing one followed by
        // data-en.json.
        JSONNode lConfig = JSON.Parse(File.ReadAllText(Path.Combine(TestProgram.StreamingAssets, "config", "config.json")));
        lConfig["languages"] = JSON.Parse(@"[""fr"", ""en""]");
        lConfig["data_urls_fr"] = JSON.Parse(@"[""" + TestProgram.ServerUrl + @"missing.json""]");
        lConfig["data_urls_en"] = JSON.Parse(@"[""" + TestProgram.ServerUrl + @"missing.json"", """ + TestProgram.ServerUrl + @"data-en.json""]");
        lConfig["resolution"] = "1280, 720";
        string lPath = Path.Combine(TestProgram.Root, "config-en.json");
        File.WriteAllText(lPath, lConfig.ToString());
        try
        {
            Assert.Contains(TestProgram.cLoaded, TestProgram.RunUntilLoaded(() => BaseApplication.GetInstance().SwitchApplication(lPath, ""), 120));
            // The English file is numbered 1, matching the position of the working URL in its
            // list.
            Assert.True(File.Exists(Path.Combine(TestProgram.StreamingAssets, "json-en", TestProgram.Today + "_data_1.json")));
            Assert.Equal("Downloads", DataManager.GetInstance().GetNode("dl-en", "en")?.Name);
            // The copy of en-card is looked up under en-card_, here through the en-a path and,
            // below, among en-b's children.
            Assert.Equal("Card", DataManager.GetInstance().GetNode("/en-a/en-card_", "en")?.Name);
            Assert.Contains(DataManager.GetInstance().GetNode("en-card_", "en"), DataManager.GetInstance().GetNode("en-b", "en").Children);
            // The mail panel scaled to the screen's width
            Assert.Equal(1280 / 1920f, TestProgram.Module<DownloadModule>().transform.localScale.x, 4);
        }
        finally
        {
            // Puts the screen back to 1920 by 1080 and reloads the run's configuration, even if an
            // assertion failed, so later tests see the full-width layout; the panel's scale above
            // was expected at 1280 / 1920 ≈ 0.6667.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow, 60);
            Assert.Contains(TestProgram.cLoaded, TestProgram.RunUntilLoaded(() => BaseApplication.GetInstance().SwitchApplication("", ""), 120));
        }
    }

    [Fact]
    public void MediaManager_DownloadsShrinksAndConvertsTheMedia_AndDropsTheFailedOnes()
    {
        TestProgram.Start();
        string lMedia = Path.Combine(TestProgram.Root, "Media");
        Texture2D lBig = MediaManager.GetInstance().GetTexture("big");
        // The 3000 × 100 PNG comes back 2048 wide and 68 high, both as a texture and as the file
        // written under Media.
        Assert.Equal(new[] { 2048, 68 }, new[] { lBig.width, lBig.height });
        using (Image lFile = Image.FromFile(Path.Combine(lMedia, "big.png")))
        {
            Assert.Equal(new[] { 2048, 68 }, new[] { lFile.Width, lFile.Height });
        }
        Assert.True(File.Exists(Path.Combine(lMedia, "guide.pdf")));
        // guide.pdf is kept, and each of its pages can be looked up by name without extension as a
        // JPEG.
        Assert.Equal(Path.Combine(lMedia, "guide_01.jpg"), MediaManager.GetInstance().GetFile("guide_01"));
        Assert.True(File.Exists(Path.Combine(lMedia, "guide_02.jpg")));
        // missing.png was never served, so it leaves neither a file nor a texture.
        Assert.False(File.Exists(Path.Combine(lMedia, "missing.png")));
        Assert.Null(MediaManager.GetInstance().GetTexture("missing"));

        // The image and the video, each named by two nodes, are requested once and kept
        Assert.Single(TestProgram.Requested, "/big.png");
        // Requested lists the paths the web server saw; each of the two files is named by two
        // cards yet appears once.
        Assert.Single(TestProgram.Requested, "/film.mp4");
        Assert.Equal(Path.Combine(lMedia, "film.mp4"), MediaManager.GetInstance().GetVideo("film"));
    }

    [Fact]
    public void DownloadModule_ShowsTheQRCodes_AndMailsTheCardToTheOffice()
    {
        TestProgram.Start();
        DownloadModule lModule = TestProgram.Module<DownloadModule>();
        // Wake and Tap come from TestProgram through the static using; the SMTP server is
        // listening before any card is shown.
        Wake();
        StringBuilder lReceived = new StringBuilder();
        Process lServer = StartSmtpServer(TestProgram.SmtpPort, lReceived);
        try
        {
            TestProgram.NavigateTo(cCardUrl);
            Assert.True(lModule.gameObject.activeInHierarchy);
            // Each QR sprite is read back and must encode the card's pdf or gpx URL exactly.
            Assert.Equal(TestProgram.ServerUrl + "guide.pdf", Decode(lModule.PDF.sprite));
            Assert.Equal(TestProgram.ServerUrl + "trace.gpx", Decode(lModule.GPX.sprite));

            Tap(lModule.mailButton);
            Assert.True(lModule.QRCodeAndButton_Window.gameObject.activeSelf);
            Assert.True(lModule.firstValidation.gameObject.activeSelf);
            // Two taps send the mail, firstValidation then validateButton; the final window
            // appears once sending ends, whether it worked or not.
            Tap(lModule.firstValidation);
            Tap(lModule.validateButton);
            Assert.True(StandIn.RunUntil(() => lModule.final_Window.gameObject.activeSelf, 60));
            Assert.True(lModule.Success.gameObject.activeSelf && !lModule.Fail.gameObject.activeSelf);
            // The last statistics line ends with the card path, the action and the card name,
            // separated by semicolons.
            Assert.EndsWith(";" + cCardUrl + ";mail;Boucle du lac", File.ReadAllLines(StatsFile).Last());
            // The body holds the pdf link and then the gpx link, one per line.
            Assert.Equal(TestProgram.ServerUrl + "guide.pdf\n" + TestProgram.ServerUrl + "trace.gpx", MailBody(lReceived));
            Assert.Contains("To: office@example.org", lReceived.ToString());
            Assert.Contains("Subject: Boucle du lac", lReceived.ToString());

            // A card with "pdf": "" seen next: its mail carries only the gpx link, its panel only the GPX code
            lock (lReceived) lReceived.Clear();
            TestProgram.NavigateTo("/dl-fiches/dl-gpx");
            // The final window is still open from the previous send and is closed before the next
            // card is sent.
            Tap(lModule.finishButton);
            Tap(lModule.firstValidation);
            Tap(lModule.validateButton);
            // Trimmed so that whitespace around the single gpx link does not matter; the mail is
            // read before waiting for the final window.
            Assert.Equal(TestProgram.ServerUrl + "col.gpx", MailBody(lReceived).Trim());
            Assert.True(StandIn.RunUntil(() => lModule.final_Window.gameObject.activeSelf, 60));
            Tap(lModule.finishButton);
            Assert.False(lModule.PDF.gameObject.activeInHierarchy);
            Assert.True(lModule.GPX.gameObject.activeInHierarchy);

            // The server gone, the connection is refused
            lServer.Kill();
            // Waits for the process to end, so nothing listens on the port when the next send is
            // tried.
            lServer.WaitForExit();
            Tap(lModule.firstValidation);
            Tap(lModule.validateButton);
            Assert.True(StandIn.RunUntil(() => lModule.final_Window.gameObject.activeSelf, 60));
            // With no server, the send fails and only the Fail marker shows.
            Assert.True(lModule.Fail.gameObject.activeSelf && !lModule.Success.gameObject.activeSelf);
            Tap(lModule.finishButton);
            Tap(lModule.backButton);
            Assert.False(lModule.QRCodeAndButton_Window.gameObject.activeSelf);
        }
        finally
        {
            // Kills the server only if the test stopped before killing it; navigating to the root
            // then hides the module, as checked below.
            if (!lServer.HasExited)
            {
                lServer.Kill();
            }
            TestProgram.NavigateTo("/");
        }
        Assert.False(lModule.gameObject.activeSelf);

        // Without an office mail, no send button
        JSONNode lConfig = JSON.Parse(File.ReadAllText(Path.Combine(TestProgram.StreamingAssets, "config", "config.json")));
        // A copy of the run's config with a blank office mail, loaded before a new module is made
        // from the DownloadModule prefab.
        lConfig["office_mail"] = "";
        string lPath = Path.Combine(TestProgram.Root, "config-nomail.json");
        File.WriteAllText(lPath, lConfig.ToString());
        ConfigurationManager.ChangeConfiguration(lPath);
        GameObject lOther = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("DownloadModule"));
        try
        {
            // One step lets the new module set itself up; without an office mail its
            // firstValidation button stays hidden.
            StandIn.Step();
            Assert.False(lOther.GetComponent<DownloadModule>().firstValidation.gameObject.activeSelf);
        }
        finally
        {
            // Cleanup destroys the copy, switches the configuration back and steps once more
            // before the next test.
            UnityEngine.Object.Destroy(lOther);
            ConfigurationManager.ChangeConfiguration("");
            StandIn.Step();
        }
    }

    private static Process StartSmtpServer(int pPort, StringBuilder pReceived)
    {
        Process lServer = new Process
        {
            StartInfo = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + pPort)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }
        };
        // Output lines arrive on another thread, so they are appended under the lock that the
        // polling in MailBody and the clearing in the test also take.
        lServer.OutputDataReceived += (s, e) => { lock (pReceived) pReceived.AppendLine(e.Data); };
        // Standard error is read and dropped so its pipe cannot fill and stall the server.
        lServer.ErrorDataReceived += (s, e) => { };
        lServer.Start();
        lServer.BeginOutputReadLine();
        lServer.BeginErrorReadLine();
        // Polls by opening a TCP connection, sleeping 50 ms after each refusal, for up to 10
        // seconds.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            try
            {
                using (new TcpClient("127.0.0.1", pPort))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
                return false;
            }
        }, 10000), "the mail server did not start");
        return lServer;
    }

    /// <summary>
    /// The text of the mail that the server received.
    /// </summary>
    private static string MailBody(StringBuilder pReceived)
    {
        // Waits up to 10 seconds for the END MESSAGE line that the server prints after a message.
        Assert.True(SpinWait.SpinUntil(() => { lock (pReceived) return pReceived.ToString().Contains("END MESSAGE"); }, 10000), "no mail received");
        string lMail = pReceived.ToString();
        // The body lies between the first blank line, which ends the headers, and the END marker:
        // with the blank line at index 100 and the marker at 180, it is the 78 characters from
        // index 102.
        string lBody = lMail.Substring(lMail.IndexOf("\n\n") + 2, lMail.IndexOf("------------ END") - lMail.IndexOf("\n\n") - 2);
        // The body arrives base64-encoded and is read as UTF-8.
        return Encoding.UTF8.GetString(Convert.FromBase64String(lBody));
    }

    /// <summary>
    /// Reads a QR code sprite back (texture rows go upwards).
    /// </summary>
    private static string Decode(Sprite pSprite)
    {
        Texture2D lTexture = pSprite.texture;
        UnityEngine.Color[] lPixels = lTexture.GetPixels();
        byte[] lGray = new byte[lPixels.Length];
        for (int i = 0; i < lPixels.Length; i++)
        {
            // GetPixels lists rows from the bottom, so each row is flipped: in a 4 × 4 texture
            // pixel 0 lands at index 12, the start of the last row of the top-down buffer.
            int lRow = lTexture.height - 1 - i / lTexture.width;
            // The green channel alone gives the gray level from 0 to 255, which is enough for
            // black and white codes.
            lGray[lRow * lTexture.width + i % lTexture.width] = (byte)(lPixels[i].g * 255);
        }
        LuminanceSource lSource = new RGBLuminanceSource(lGray, lTexture.width, lTexture.height, RGBLuminanceSource.BitmapFormat.Gray8);
        // HybridBinarizer turns the gray levels into black and white before the reader decodes the
        // code and returns its text.
        return new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(lSource))).Text;
    }
}
