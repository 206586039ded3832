using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program once for the whole test run, as the Player does, on data written into a temporary folder:
/// the shipped StreamingAssets, a small terrain, the config below, and every tests/TestData/json-fr/*.json file.
/// A local HTTP server serves the folder "www" of the run ("{server}" in test data) and notes the paths asked (Requested); "{smtp_port}" is a free port for a mail server.
/// </summary>
public static class TestProgram
{
    public static string Root { get; private set; }
    public static string StreamingAssets { get; private set; }
    public static string Www { get; private set; }
    public static string ServerUrl { get; private set; }
    public static int SmtpPort { get; private set; }
    /// <summary>
    /// This is evaluated on each call, so it follows the clock.
    /// </summary>
    public static string Today { get { return DateTime.Now.ToString("yyyyMMdd"); } }
    public static string StartLog { get; private set; }
    public const string cLoaded = "[Chargement] Fin du chargement";
    /// <summary>
    /// It is concurrent because the server thread fills it while tests read it.
    /// </summary>
    public static readonly ConcurrentQueue<string> Requested = new ConcurrentQueue<string>();

    private static HttpListener sServer;

    public static void Start()
    {
        // Only the first call starts the program. Later calls check that the start succeeded.
        if (Root != null)
        {
            Assert.True(StartLog.Contains(cLoaded), "the program did not start");
            return;
        }

        // A new GUID gives each run its own folder.
        Root = Path.Combine(Path.GetTempPath(), "pritetro-tests-" + Guid.NewGuid().ToString("N"));
        StreamingAssets = Path.Combine(Root, "Assets", "StreamingAssets");
        Www = Path.Combine(Root, "www");
        Directory.CreateDirectory(Www);
        string lProgramDir = AppDomain.CurrentDomain.BaseDirectory;
        CopyDirectory(Path.Combine(lProgramDir, "Assets", "StreamingAssets"), StreamingAssets);
        // The shipped data is dropped so that only the test data is loaded.
        Directory.Delete(Path.Combine(StreamingAssets, "json-fr"), true);
        // The server has to run before PrepareData and Served, which need ServerUrl and SmtpPort.
        StartServer();

        // Each test class may prepare its served files before the start: static void PrepareData()
        foreach (MethodInfo lPrepare in typeof(TestProgram).Assembly.GetTypes().Select(t => t.GetMethod("PrepareData", BindingFlags.Static | BindingFlags.Public)).Where(m => m != null))
        {
            lPrepare.Invoke(null, null);
        }

        // The data of each test class, named with today's date as downloaded data is, so that the download keeps it
        Directory.CreateDirectory(Path.Combine(StreamingAssets, "json-fr"));
        foreach (string lFile in Directory.GetFiles(Path.Combine(lProgramDir, "TestData", "json-fr")))
        {
            // "{server}" and "{smtp_port}" are replaced before writing.
            File.WriteAllText(Path.Combine(StreamingAssets, "json-fr", Today + "_" + Path.GetFileName(lFile)), Served(File.ReadAllText(lFile)));
        }
        File.WriteAllText(Path.Combine(StreamingAssets, "config", "config.json"), Served(File.ReadAllText(Path.Combine(lProgramDir, "TestData", "config.json"))));
        TestTerrain.Write(Path.Combine(StreamingAssets, "terrain-test"));
        File.WriteAllText(Path.Combine(StreamingAssets, "config", "terrainData.txt"), string.Join("\n",
            "mnt_data_path=Assets/StreamingAssets/terrain-test/mnt",
            "rgb_data_path=Assets/StreamingAssets/terrain-test/rgb",
            "mnt_nodata_file_path=Assets/StreamingAssets/terrain-test/nodata.raw",
            "forestFilePath=Assets/StreamingAssets/terrain-test/forest.png",
            "rgb_nodata_file_path=Assets/StreamingAssets/terrain/nodata.dds",
            "minmax_file_path=Assets/StreamingAssets/terrain-test/minmax.bin",
            "boundaries_file_path=Assets/StreamingAssets/terrain-test/boundaries.txt",
            "detail=120"));

        // The relative paths in terrainData.txt and the config resolve against Root from here on.
        Environment.CurrentDirectory = Root;
        StandIn.SetDataPath(Path.Combine(Root, "Assets"));
        Debug.Log("Test run in " + Root);
        Program.RegisterScenes();
        // The whole loading gets up to 300 s.
        StartLog = RunUntilLoaded(() => SceneManager.LoadScene("SelectTemplate"), 300);
        Assert.True(StartLog.Contains(cLoaded), "the loading did not close");

        // The idle screen shows at the start, until a first tap closes it
        Module<DynamicScreenModule>().Deactivate();
        // Files still open at exit make the delete throw IOException, which is ignored.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }

    /// <summary>
    /// "{server}" in test data stands for the local HTTP server's address.
    /// </summary>
    public static string Served(string pText)
    {
        return pText.Replace("{server}", ServerUrl).Replace("{smtp_port}", SmtpPort.ToString());
    }

    /// <summary>
    /// Runs pStart, then the frames until the program logs the end of its loading; returns what it logged meanwhile.
    /// </summary>
    public static string RunUntilLoaded(Action pStart, float pMaxSeconds)
    {
        TextWriter lConsole = Console.Out;
        StringWriter lLog = new StringWriter();
        // Console output is captured so the caller can search the loading log.
        Console.SetOut(lLog);
        try
        {
            pStart();
            // A timeout is not asserted here. Callers check the returned log for cLoaded.
            StandIn.RunUntil(() => lLog.ToString().Contains(cLoaded), pMaxSeconds);
        }
        finally
        {
            // The console is restored and the captured text echoed even when pStart throws, so no
            // output is lost.
            Console.SetOut(lConsole);
            Console.Write(lLog.ToString());
        }
        return lLog.ToString();
    }

    public static T Module<T>()
    {
        T lModule;
        Assert.True(BaseApplication.GetModule(out lModule), typeof(T).Name + " is not set up");
        return lModule;
    }

    /// <summary>
    /// Navigates as a click on an item does, and lets the menus open.
    /// </summary>
    public static void NavigateTo(string pUrl)
    {
        BaseApplication.GetInstance().MenuMgr.NavigateTo(pUrl);
        StandIn.Run(1f);
    }

    public static int FreePort()
    {
        // Port 0 lets the system choose a free port. It is released at once, so it is free only
        // until something else binds it.
        TcpListener lFree = new TcpListener(IPAddress.Loopback, 0);
        lFree.Start();
        int lPort = ((IPEndPoint)lFree.LocalEndpoint).Port;
        lFree.Stop();
        return lPort;
    }

    /// <summary>
    /// A tap: pressed one frame, released the next.
    /// </summary>
    public static void TapAt(Vector2 pPosition)
    {
        StandIn.SetMouse(pPosition, true);
        StandIn.Step();
        StandIn.SetMouse(pPosition, false);
        StandIn.Step();
    }

    /// <summary>
    /// A tap in the middle of a UI element.
    /// </summary>
    public static void Tap(Component pTarget)
    {
        RectTransform lRect = (RectTransform)pTarget.transform;
        Rect lArea = lRect.rect;
        TapAt(lRect.TransformPoint(new Vector3(lArea.x + lArea.width / 2, lArea.y + lArea.height / 2, 0)));
    }

    /// <summary>
    /// Closes the idle screen and touches the header's logo (no button there): the timeout starts again.
    /// </summary>
    public static void Wake()
    {
        Start();
        Module<DynamicScreenModule>().Deactivate();
        TapAt(new Vector2(250, 1020));
    }

    private static void StartServer()
    {
        SmtpPort = FreePort();
        ServerUrl = "http://127.0.0.1:" + FreePort() + "/";
        sServer = new HttpListener();
        sServer.Prefixes.Add(ServerUrl);
        sServer.Start();
        new Thread(() =>
        {
            while (sServer.IsListening)
            {
                // GetContext blocks, so requests are served one at a time.
                HttpListenerContext lContext = sServer.GetContext();
                // Every path is recorded, including those that end in 404.
                Requested.Enqueue(lContext.Request.Url.AbsolutePath);
                string lPath = Path.Combine(Www, Uri.UnescapeDataString(lContext.Request.Url.AbsolutePath.TrimStart('/')));
                if (File.Exists(lPath))
                {
                    byte[] lBytes = File.ReadAllBytes(lPath);
                    lContext.Response.ContentLength64 = lBytes.Length;
                    lContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
                }
                else
                {
                    lContext.Response.StatusCode = 404;
                }
                // Closing sends the response, including the 404.
                lContext.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    private static void CopyDirectory(string pFrom, string pTo)
    {
        Directory.CreateDirectory(pTo);
        foreach (string lFile in Directory.GetFiles(pFrom))
        {
            // File.Copy does not overwrite, which holds here because Root is a new folder.
            File.Copy(lFile, Path.Combine(pTo, Path.GetFileName(lFile)));
        }
        foreach (string lDir in Directory.GetDirectories(pFrom))
        {
            CopyDirectory(lDir, Path.Combine(pTo, Path.GetFileName(lDir)));
        }
    }
}
