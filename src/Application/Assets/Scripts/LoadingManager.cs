using UnityEngine;

/// <summary>
/// State of the loading screen shown while the application starts.
/// </summary>
public static class LoadingManager
{
    public static bool isDownloading = false;

    public static string Info { get; private set; }
    public static float MainCompletion { get; private set; }
    public static float SecondCompletion { get; private set; }
    public static bool SecondCompletionShown { get; private set; }
    public static bool IsClosed { get; private set; }

    public static void SetInfo(string pInfo)
    {
        if (Info != pInfo)
        {
            Debug.Log("[Chargement] " + pInfo);
        }
        Info = pInfo;
        IsClosed = false;
    }

    public static void SetMainCompletion(float pValue)
    {
        MainCompletion = pValue;
    }

    public static void SetSecondCompletion(float pValue, bool pShown)
    {
        SecondCompletion = pValue;
        SecondCompletionShown = pShown;
    }

    public static void Close()
    {
        MainCompletion = 1f;
        IsClosed = true;
        Debug.Log("[Chargement] Fin du chargement");
    }
}
