/*
 * Copies every remote media file referenced by data nodes, styles and per-department landmark
 * lists into a local Media folder, then indexes that folder so ids or URLs resolve to local paths.
 * Setup is the coroutine entry point. It runs DownloadAllMedia, which collects URLs and passes
 * them to Downloading. Downloading runs up to 10 DownloadFile coroutines at once through shared
 * counters and deletes failed files at the end. LoadLocalMedia then fills mLocalUrlById, which
 * every getter reads, so lookups only succeed for files indexed after Setup finishes.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System.Linq;
using System.Diagnostics;

/// <summary>
/// Manage URL  and ID for media in the app.
/// Download all media at start
/// </summary>
public class MediaManager
{
    string MEDIA_PATH = "";

    const string pritetroDefaultPath = "http://content.example/AppPritetro/Pritetro_Projets/Pritetro_Default";

    /// <summary>
    /// Keys are file names without extension; values are full local paths. It is created in Setup,
    /// so it is null before Setup runs.
    /// </summary>
    Dictionary<string, string> mLocalUrlById;

    private static MediaManager mInstance;

    private const string cIdKey = "id";

    private const string cUrlKey = "url";

    public string MediaFolder { get; private set; }

    /// <summary>
    /// Created on the first call; every later call returns the same object.
    /// </summary>
    public static MediaManager GetInstance()
    {
        if (mInstance == null)
        {
            mInstance = new MediaManager();
        }

        return mInstance;
    }

    /// <summary>
    /// URLs from node "images" and "medias" lists. DownloadFile checks membership here to pick the
    /// resize flag, so style and landmark files are converted without resizing.
    /// </summary>
    List<string> urlsToResize = new List<string>();

    /// <summary>
    /// Paths of downloads that failed or could not be converted. They are deleted after all
    /// downloads end, and because Downloading skips files that already exist, a deleted file is
    /// fetched again on the next run.
    /// </summary>
    List<string> filesToDelete = new List<string>();

    private MediaManager()
    {
        // The folder sits under the working directory, or under its parent when a fixed marker
        // file exists. CreateDirectory leaves an existing folder untouched.
        string path = Directory.GetCurrentDirectory();

        if (File.Exists(@"C:/Pritetro/id.txt"))
        {
            path = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
        }

        MediaFolder = Path.Combine(path, @"Media");

        Directory.CreateDirectory(MediaFolder);
    }

    public IEnumerator Setup()
    {
        // The index is rebuilt only after the download coroutine completes, so it covers files
        // from this run and earlier runs.
        mLocalUrlById = new Dictionary<string, string>();
        LoadingManager.SetInfo("Téléchargements des nouvelles données ...");
        Stopwatch lTime = new Stopwatch();
        lTime.Start();
        yield return CoroutineObject.GetInstance().StartCoroutine(DownloadAllMedia());
        lTime.Stop();
        UnityEngine.Debug.Log("Téléchargement des médias ! " + lTime.ElapsedMilliseconds + "ms");
        LoadLocalMedia();
    }

    #region Downloading

    public IEnumerator DownloadAllMedia()
    {
        // Landmark files come first, then each node's images, its non-empty media URLs and its
        // video. URLs are not deduplicated.
        List<string> lUrlsToTest = GetLandmarksFiles();
        urlsToResize = new List<string>();
        foreach (var n in DataManager.GetInstance().GetAllNode())
        {
            if (n.ContentNode != null && n.ContentNode["images"] != null)
            {
                for (int i = 0; i < n.ContentNode["images"].Count; i++)
                {
                    lUrlsToTest.Add(n.ContentNode["images"][i]);
                    urlsToResize.Add(n.ContentNode["images"][i]);
                }
            }
            if (n.ContentNode != null && n.ContentNode["medias"] != null)
            {
                for (int i = 0; i < n.ContentNode["medias"].Count; i++)
                {
                    if (!string.IsNullOrEmpty((string)n.ContentNode["medias"][i][cUrlKey]))
                    {
                        lUrlsToTest.Add(n.ContentNode["medias"][i][cUrlKey]);
                        urlsToResize.Add(n.ContentNode["medias"][i][cUrlKey]);
                    }
                }
            }
            if (n.ContentNode != null && n.ContentNode["video"] != null)
            {
                lUrlsToTest.Add(n.ContentNode["video"]);
            }
        }
        var lStyles = Style.GetAllStyles();
        for (int i = 0; i < lStyles.Count; i++)
        {
            var lValues = lStyles[i].GetAllValues();
            for (int j = 0; j < lValues.Count; j++)
            {
                // Only style values beginning with "http" are treated as remote files.
                if (lValues[j].StartsWith("http"))
                {
                    lUrlsToTest.Add(lValues[j]);
                }
            }
        }

        yield return CoroutineObject.GetInstance().StartCoroutine(Downloading(lUrlsToTest));
    }

    /// <summary>
    /// downloadCount counts in-flight downloads and downloadFinish counts completed ones. Both are
    /// shared with DownloadFile, whose shown exit paths each decrement the first and increment the
    /// second once; otherwise the waiting loops in Downloading would never end.
    /// </summary>
    int downloadCount = 0;
    int downloadFinish = 0;

    private IEnumerator Downloading(List<string> urls)
    {
        filesToDelete = new List<string>();
        downloadFinish = 0;
        downloadCount = 0;
        // Caps concurrent downloads at 10.
        int lateralDownloadCount = 10;
        LoadingManager.isDownloading = true;
        for (int i = 0; i < urls.Count; i++)
        {
            // Yields a frame while the cap is reached, updating the progress text. For 25 of 100
            // finished, the "00 %" format shows "25 %".
            while (downloadCount >= lateralDownloadCount)
            {
                LoadingManager.SetInfo("Téléchargement des fichiers : " + ((float)downloadFinish / urls.Count).ToString("00 %") + "\n(" + downloadFinish + "/" + urls.Count + " fichiers)");
                yield return null;
            }
            // The local name is the URL's file name in MediaFolder. '%' is replaced by '_' across
            // the whole path, matching the same replacement GetTexture applies to ids.
            string lPath = Path.Combine(MediaFolder, Path.GetFileName(urls[i])).Replace("%", "_");
            // Files already on disk, and entries not starting with "http" or "file", count as
            // finished without a request.
            if (!File.Exists(lPath) && (urls[i].StartsWith("http") || urls[i].StartsWith("file")))
            {
                // Started without waiting, so several downloads run in parallel under the cap.
                CoroutineObject.GetInstance().StartCoroutine(DownloadFile(urls[i], lPath));
                downloadCount++;
            }
            else
                downloadFinish++;
        }
        // Waits until every started download has reported back before deleting anything.
        while (downloadCount > 0)
        {
            LoadingManager.SetInfo("Téléchargement des fichiers : " + ((float)downloadFinish / urls.Count).ToString("00 %") + "\n(" + downloadFinish + "/" + urls.Count + " fichiers)");
            yield return null;
        }

        // Each failed deletion is logged and the loop continues with the next file.
        for (int i = 0; i < filesToDelete.Count; i++)
        {
            try
            {
                File.Delete(filesToDelete[i]);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Fail to delete file : " + filesToDelete[i] + " ===> " + e.Message);
            }
        }

        LoadingManager.isDownloading = false;
    }

    private IEnumerator DownloadFile(string url, string lPath)
    {

        UnityWebRequest lrequest = new UnityWebRequest(url);
        try
        {
            // DownloadHandlerFile writes the response straight to lPath. An ArgumentException here
            // ends the coroutine after the same counter bookkeeping as the normal path.
            lrequest.downloadHandler = new DownloadHandlerFile(lPath);
        }
        catch (ArgumentException e)
        {
            filesToDelete.Add(lPath);
            UnityEngine.Debug.LogWarning("Issue when downloading : " + url + "\nError : " + e.Message);
            downloadCount--;
            downloadFinish++;
            UnityEngine.Debug.LogError("We have to manage case of url with parameters");
            lrequest.Dispose();
            yield break;
        }
        yield return lrequest.SendWebRequest();

        // Both HTTP and network errors queue the partial file for deletion.
        if (lrequest.isHttpError || lrequest.isNetworkError)
        {
            filesToDelete.Add(lPath);
            UnityEngine.Debug.LogWarning("Issue when downloading : " + url + "\nError : " + lrequest.error);
        }
        else
        {
            try
            {
                // Images are converted first, then PDFs are handled. An exception from either
                // queues the file for deletion.
                ConvertAndResizeImage(lPath, urlsToResize.Contains(url));
                ManagePdf(lPath);
            }
            catch (Exception e)
            {
                filesToDelete.Add(lPath);
                UnityEngine.Debug.LogWarning("Issue when converting : " + lPath + "\nError : " + e.Message);
            }
        }
        lrequest.Dispose();

        downloadCount--;
        downloadFinish++;
    }

    private void ConvertAndResizeImage(string lPath, bool resize)
    {
        // The extension test is case-insensitive, and paths containing "landmarknames" are left
        // unconverted.
        if ((lPath.ToLower().EndsWith("jpg") || lPath.ToLower().EndsWith("jpeg") || lPath.ToLower().EndsWith("png") || lPath.ToLower().EndsWith("bmp")))
        {
            if (!lPath.ToLower().Contains("landmarknames"))
            {
                try
                {
                    // Passes fixed limits of 2048 by 2048 and the value 90 to ConvertImage,
                    // together with the resize flag.
                    TexturesUtils.ConvertImage(lPath, 2048, 2048, resize, 90);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("Error when convert : " + e.GetType() + " : " + e.Message + "\nStackTrace : " + e.StackTrace);
                    filesToDelete.Add(lPath);
                }
            }
        }
    }

    private void ManagePdf(string lPath)
    {
        // Runs only when the configuration has a "convertPDF" key.
        if (lPath.ToLower().EndsWith("pdf") && ConfigurationManager.ContainsKey("convertPDF"))
        {
            string pdfPath = lPath;
            string pdfImagePath = lPath.Replace(".pdf", ".jpg");
            string pdfImageFolder = lPath.Replace(".pdf", string.Empty);
            // For "a.pdf", conversion is skipped only when both "a_01.jpg" and the folder "a"
            // already exist; if either is missing, it converts.
            if (!File.Exists(pdfImagePath.Replace(".jpg", "_01.jpg")) || !Directory.Exists(pdfImageFolder))
            {
                ConvertPDF.PDFConvert pdfConverter = new ConvertPDF.PDFConvert();
                pdfConverter.ConvertpdfTojpg(pdfPath, pdfImagePath, 1, 2, "jpeg", 600, 600);
            }
        }
    }

    #endregion

    /// <summary>
    /// Indexes by file name without extension. When two files share a name, such as "x.jpg" and
    /// "x.png", the one Directory.GetFiles lists first is kept.
    /// </summary>
    private void LoadLocalMedia()
    {
        var lFiles = Directory.GetFiles(MediaFolder);
        for (int i = 0; i < lFiles.Length; i++)
        {
            string lId = Path.GetFileNameWithoutExtension(lFiles[i]);
            if (!mLocalUrlById.ContainsKey(lId))
            {
                mLocalUrlById.Add(lId, lFiles[i]);
            }
        }
    }

    private void LoadMedia(JSONNode pNode)
    {
        if (pNode[cIdKey] != null && pNode[cUrlKey] != null)
        {
            mLocalUrlById.Add(pNode[cIdKey], pNode[cUrlKey]);
        }
    }

    private List<string> GetLandmarksFiles()
    {
        // Produces two entries per department id: a landmark texture PNG and a landmark info JSON,
        // both under the same base URL.
        var lUrlsToTest = new List<string>();
        string[] lDptId = ConfigurationManager.GetDptLandmarks();
        string urlFullLandmarks = "http://content.example/AppPritetro/Pritetro_Projets/fullLandmark_v2/";
        for (int i = 0; i < lDptId.Length; i++)
        {
            lUrlsToTest.Add(Path.Combine(urlFullLandmarks, lDptId[i] + "_landmarks_texture.png"));
            lUrlsToTest.Add(Path.Combine(urlFullLandmarks, lDptId[i] + "_landmarks_infos.json"));
        }
        return lUrlsToTest;
    }

    /// <summary>
    /// Get Sprite from media id
    /// </summary>
    /// <param name="pId">Media id</param>
    /// <returns>The sprite</returns>
    public Sprite GetSprite(string pId, FilterMode filter = FilterMode.Trilinear, TextureWrapMode wrap = TextureWrapMode.Clamp)
    {
        // Returns null when no texture was produced; otherwise the sprite covers the whole texture
        // and is pivoted at its centre.
        Texture2D tex = GetTexture(pId, filter, wrap);
        if (tex == null)
            return null;
        var lSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        lSprite.name = tex.name;
        return lSprite;
    }

    /// <summary>
    /// Marked obsolete as an error, so any call to it fails to compile. The lookup tries the exact
    /// id, then the file name without extension.
    /// </summary>
    [Obsolete("please use asynchronous process",true)]
    public Mesh GetMesh(string pId)
    {
        if (mLocalUrlById.ContainsKey(pId))
        {
            try
            {
                return FastObjImporter.Instance.ImportFile(mLocalUrlById[pId]);
            }
            catch
            {
                UnityEngine.Debug.Log("Fail to parse obj : " + mLocalUrlById[pId]);
                return null;
            }
        }
        else
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(pId);

            if (mLocalUrlById.ContainsKey(name))
            {
                try
                {
                    return FastObjImporter.Instance.ImportFile(mLocalUrlById[name]);
                }
                catch
                {
                    UnityEngine.Debug.Log("Fail to parse obj : " + name);
                    return null;
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("No mesh for id : " + pId);
                return null;
            }
        }
    }


    /// <summary>
    /// Get Texture from media id
    /// </summary>
    /// <param name="pId">Media id</param>
    /// <returns>The texture</returns>
    public Texture2D GetTexture(string pId, FilterMode filter = FilterMode.Trilinear, TextureWrapMode wrap = TextureWrapMode.Clamp)
    {
        if (string.IsNullOrEmpty(pId))
            return null;

        // The id is reduced to the file name without extension, with '%' replaced by '_', the same
        // form the index keys take after Downloading. An unknown id passes an empty path to
        // TextureFromFile.
        pId = System.IO.Path.GetFileNameWithoutExtension(pId).Replace("%", "_");
        string lPath = "";

        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(pId))
            lPath = mLocalUrlById[pId];

        Texture2D tCurrent = TexturesUtils.TextureFromFile(lPath, filter, wrap);
        if (tCurrent != null)
            tCurrent.name = "";
        return tCurrent;
    }

    public bool IsVideo(string URL)
    {
        var id = Path.GetFileNameWithoutExtension(URL);
        string lPath = "";

        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(id))
            lPath = mLocalUrlById[id];

        // The extension test runs on the local path and is case-sensitive. An unknown id leaves
        // the path empty, so the result is false.
        return lPath.EndsWith(".avi") || lPath.EndsWith(".mp4") || lPath.EndsWith(".m4v");
    }

    public string GetVideo(string URL)
    {
        var name = Path.GetFileNameWithoutExtension(URL);
        string lPath = "";

        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(name))
            lPath = mLocalUrlById[name];

        // Returns an empty string both when the id is unknown and when the indexed file is gone
        // from disk.
        if (!File.Exists(lPath))
        {
            UnityEngine.Debug.LogWarning("No video for : " + name);
            lPath = "";
        }
        return lPath;
    }

    public string GetFile(string pId)
    {
        // Falls back to the input unchanged when no local file matches, so callers receive the
        // original value.
        var lRetPath = pId;
        var name = System.IO.Path.GetFileNameWithoutExtension(pId);
        if (mLocalUrlById != null && mLocalUrlById.ContainsKey(name))
        {
            lRetPath = mLocalUrlById[name];
        }
        return lRetPath;
    }

    public Font GetFont(string pId)
    {
        var lPath = GetFile(pId);
        var name = System.IO.Path.GetFileNameWithoutExtension(lPath);
        // The font is looked up among installed OS fonts by its file name; when absent, it is
        // installed from the local file before a size-100 dynamic font is created.
        if (!Font.GetOSInstalledFontNames().Contains(name))
        {
            FontManager.InstallFont(lPath);
        }
        return Font.CreateDynamicFontFromOSFont(name, 100);
    }

    public GameObject GetGameObjectFromAssetBundle(string pId, string pName)
    {
        if (string.IsNullOrEmpty(pId))
            return null;

        // Tries the exact id first, then the file name without extension. Both keys index the same
        // map.
        if (!mLocalUrlById.ContainsKey(pId))
        {
            pId = System.IO.Path.GetFileNameWithoutExtension(pId);
            if (!mLocalUrlById.ContainsKey(pId))
            {
                UnityEngine.Debug.LogError("No gameobject for : " + pId);
                return null;
            }
        }
        AssetBundle myLoadedAssetBundle = AssetBundle.LoadFromFile(mLocalUrlById[pId]);
        if (myLoadedAssetBundle == null)
        {
            UnityEngine.Debug.LogError("Failed to load AssetBundle !");
            return null;
        }

        GameObject lLoaded = myLoadedAssetBundle.LoadAsset<GameObject>(pName);
        // Unload(false) releases the bundle but keeps the loaded prefab, so a later call can load
        // the same bundle file again.
        myLoadedAssetBundle.Unload(false);
        if (lLoaded != null)
            lLoaded.name = pName;

        return lLoaded;
    }

}
