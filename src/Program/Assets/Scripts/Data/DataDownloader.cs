/*
 * Downloads the JSON data files for every configured language into a "json-<language>" folder
 * under streaming assets, always handling "fr" first. Each configured URL is saved as a file named
 * with today's date and the URL's index. The static noError flag is reset for each language and
 * combined with the result of every download. Only when all of them succeed are files without
 * today's date prefix deleted. On a demo machine that already has files, the download is skipped
 * and the cached files are kept.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>
/// Helper to setup the application.
/// This script download all the data that will be used in the application.
/// </summary>
public class DataDownloader
{
    public static IEnumerator Setup()
    {
        // When ignoreDownload is set, the whole download step is skipped and existing files are
        // used as they are.
        if (ignoreDownload)
        {
            yield break;
        }
        var lLanguages = ConfigurationManager.GetLanguages();
        yield return CoroutineObject.GetInstance().StartCoroutine(DownloadLanguage("fr"));
        // GetLanguages returns a new list, so removing "fr" here only prevents a second download
        // and leaves the configuration unchanged.
        lLanguages.Remove("fr");
        for (int i = 0; i < lLanguages.Count; i++)
        {
            yield return CoroutineObject.GetInstance().StartCoroutine(DownloadLanguage(lLanguages[i]));
        }
    }

    private static IEnumerator DownloadLanguage(string language = "fr")
    {
        LoadingManager.SetInfo("Chargements des langues (" + language + ")");
        string lJSONsDirPath = Path.Combine(Application.streamingAssetsPath, "json-" + language);
        Directory.CreateDirectory(lJSONsDirPath);

        List<string> lURLs = ConfigurationManager.GetDataUrl(language);

        // With no URLs the coroutine stops before pruning, so any files already in the folder are
        // kept.
        if (lURLs.Count == 0)
        {
            yield break;
        }

        yield return null;
        noError = true;
        if (!ConfigurationManager.IsDemoMachine() || Directory.GetFiles(lJSONsDirPath).Length == 0)
        {
            yield return CoroutineObject.GetInstance().StartCoroutine(DownloadFiles(lJSONsDirPath, lURLs));
        }
        else
        {
            // Forcing noError to false prevents the pruning below from deleting the cached files.
            noError = false;
        }

        List<string> lFilesToDelete = new List<string>();
        var lCurDate = System.DateTime.Now.ToString("yyyyMMdd");
        foreach (var file in Directory.GetFiles(lJSONsDirPath))
        {
            // Files are deleted only after every download succeeded. One failed URL keeps all
            // older files, so the previous data set stays complete.
            if (!Path.GetFileName(file).StartsWith(lCurDate) && noError)
            {
                lFilesToDelete.Add(file);
            }
        }

        for (int lIDFile = 0; lIDFile < lFilesToDelete.Count; lIDFile++)
        {
            File.Delete(lFilesToDelete[lIDFile]);
        }
    }

    private static IEnumerator DownloadFiles(string dirTarget, List<string> urls)
    {
        LoadingManager.isDownloading = true;
        int lTimeout = 60;
        // S'il n'y a pas de fichier json dans le répertoire, on n'applique pas le timeout, forcément il faut le faire
        if (Directory.GetFiles(dirTarget).Length == 0)
            lTimeout = int.MaxValue;

        for (int lIdUrl = 0; lIdUrl < urls.Count; lIdUrl++)
        {
            // Quote characters are stripped from the URL, and the cleaned value is written back
            // into the caller's list.
            urls[lIdUrl] = urls[lIdUrl].Replace("\"", string.Empty);

            LoadingManager.SetInfo("Téléchargements des données (00%)");
            yield return null;
            var lWWW = UnityWebRequest.Get(urls[lIdUrl]);
            lWWW.timeout = lTimeout;
            var waiter = lWWW.SendWebRequest();
            
            while (!waiter.isDone)
            {
                LoadingManager.SetInfo("Téléchargements des données (" + waiter.progress.ToString("00%") + ")");
                yield return null;
            }
            bool lDownloaded = !lWWW.isHttpError && !lWWW.isNetworkError;
            noError &= lDownloaded;
            // The name combines today's date and the URL index, so a second run on the same day
            // overwrites the file at the same index.
            string lFileName = System.DateTime.Now.ToString("yyyyMMdd") + "_data_" + lIdUrl + ".json";

            if (lDownloaded)
            {
                LoadingManager.SetInfo("Ecritures des fichiers");
                yield return null;
                var lWatchWriteFile = new Stopwatch();
                lWatchWriteFile.Start();
                File.WriteAllText(Path.Combine(dirTarget, lFileName), lWWW.downloadHandler.text);
                lWatchWriteFile.Stop();
                Debug.Log("Ecritures des fichiers : " + lWatchWriteFile.ElapsedMilliseconds + "ms");
                yield return null;
            }
            else
            {
                Debug.LogError("erreur lors du chargement du fichier de données " + urls[lIdUrl] + " : " + lWWW.error);
            }
            lWWW.Dispose();
        }

        LoadingManager.isDownloading = false;
    }

    public static bool ignoreDownload = false;

    private static bool noError = true;
}
