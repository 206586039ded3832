using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: loads the start scene and runs the player loop for the seconds given on the command line.
/// </summary>
public static class Program
{
    /// <summary>
    /// The scene "SelectTemplate": one GameObject holding the application.
    /// </summary>
    public static void RegisterScenes()
    {
        StandIn.RegisterScene("SelectTemplate", () => new GameObject("Application").AddComponent<PritetroApplication>());
    }

    public static int Main(string[] args)
    {
        float lSeconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;

        RegisterScenes();
        SceneManager.LoadScene("SelectTemplate");

        // Frames at real-time pace: a frame never runs ahead of the wall clock
        Stopwatch lClock = Stopwatch.StartNew();
        while (Time.time < lSeconds)
        {
            StandIn.Step();
            long lAhead = (long)(Time.time * 1000) - lClock.ElapsedMilliseconds;
            if (lAhead > 0)
            {
                Thread.Sleep((int)lAhead);
            }
        }
        return 0;
    }
}
