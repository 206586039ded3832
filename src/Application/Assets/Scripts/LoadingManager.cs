using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading screen shown while the application starts (view "LoadingScreen", above MainCanvas): the current step's message,
/// a main bar and a second bar whose widths follow their values; its messages also go to the log.
/// </summary>
public static class LoadingManager
{
    public static bool isDownloading = false;

    private static string mInfo;
    private static GameObject mScreen;
    private static Text mText;
    private static RectTransform mMainBar;
    private static RectTransform mSecondBar;

    public static void SetInfo(string pInfo)
    {
        if (mInfo != pInfo)
        {
            Debug.Log("[Chargement] " + pInfo);
        }
        mInfo = pInfo;
        if (mScreen == null)
        {
            // Kept over a SwitchApplication's scene load, until Close
            mScreen = Object.Instantiate(Resources.Load<GameObject>("LoadingScreen"));
            Object.DontDestroyOnLoad(mScreen);
            mText = mScreen.transform.Find("Background/Info").GetComponent<Text>();
            mMainBar = (RectTransform)mScreen.transform.Find("Background/MainBack/Bar");
            mSecondBar = (RectTransform)mScreen.transform.Find("Background/SecondBack/Bar");
        }
        mText.text = pInfo;
    }

    public static void SetMainCompletion(float pValue)
    {
        if (mScreen != null)
        {
            mMainBar.anchorMax = new Vector2(pValue, 1.0f);
        }
    }

    public static void SetSecondCompletion(float pValue, bool pShown)
    {
        if (mScreen != null)
        {
            mSecondBar.anchorMax = new Vector2(pValue, 1.0f);
            mSecondBar.parent.gameObject.SetActive(pShown);
        }
    }

    public static void Close()
    {
        Debug.Log("[Chargement] Fin du chargement");
        if (mScreen != null)
        {
            Object.Destroy(mScreen);
            mScreen = null;
        }
    }
}
