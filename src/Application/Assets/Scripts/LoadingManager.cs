using UnityEngine;

/// <summary>
/// The loading screen shown while the application starts: its messages go to the log, its progress bars are not drawn.
/// </summary>
public static class LoadingManager
{
    public static bool isDownloading = false;

    private static string mInfo;

    public static void SetInfo(string pInfo)
    {
        if (mInfo != pInfo)
        {
            Debug.Log("[Chargement] " + pInfo);
        }
        mInfo = pInfo;
    }

    public static void SetMainCompletion(float pValue)
    {
    }

    public static void SetSecondCompletion(float pValue, bool pShown)
    {
    }

    public static void Close()
    {
        Debug.Log("[Chargement] Fin du chargement");
    }
}
