/*
 * Fetches weather forecasts for the configured position and language, hands the parsed JSON to
 * WeatherInfos, then raises WeatherUpdated. Setup creates the view, parents it to the main canvas
 * and calls its Init, then waits for a first download. UpdateModule and UpdateLanguage each start
 * a new download without waiting for it to finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Télécharge les prévisions météo et les confie à WeatherInfos ; la vue météo du template les affiche.
/// </summary>
public class WeatherModule : MonoBehaviour, IModule
{
    public event EventHandler WeatherUpdated;

    private string mUrl;
    private GameObject mView;

    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        // Adresse des prévisions 5 jours / 3 heures : {0} latitude, {1} longitude, {2} langue
        mUrl = ConfigurationManager.GetWeatherUrl();

        // La vue météo du template, sinon la vue par défaut
        IWeatherMenu lMenu = (IWeatherMenu)Utils.CreateObjectWithInterface(ConfigurationManager.GetTemplate() + "_Weather", typeof(IWeatherMenu), out mView);
        // mView is null only when no "<template>_Weather" prefab exists. The default view is then
        // used, and since lMenu is null, it is not initialised with this module.
        if (mView == null)
        {
            mView = Instantiate(Resources.Load<GameObject>("WeatherMenu_Right"));
        }
        mView.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform, false);
        if (lMenu != null)
        {
            lMenu.Init(this);
        }

        yield return StartCoroutine(DownloadWeather_Coroutine(ConfigurationManager.TabCoord, LanguageManager.CurrentLanguage));
    }

    public void DownloadWeather(GPSCoords coords, string lang)
    {
        StartCoroutine(DownloadWeather_Coroutine(coords, lang));
    }

    private IEnumerator DownloadWeather_Coroutine(GPSCoords pCoords, string pLang)
    {
        // The conversion returns longitude first, while the URL format takes latitude as its first
        // argument.
        var (lLongitude, lLatitude) = Conversion.Lambert93ToWGS84(pCoords);
        // Invariant culture keeps a decimal point in the coordinates whatever the device locale.
        string lUrl = string.Format(CultureInfo.InvariantCulture, mUrl, lLatitude, lLongitude, pLang);

        using (UnityWebRequest lRequest = UnityWebRequest.Get(lUrl))
        {
            lRequest.timeout = (int)ConfigurationManager.Timeout;
            yield return lRequest.SendWebRequest();

            if (lRequest.isHttpError || lRequest.isNetworkError)
            {
                Debug.LogError("Erreur lors du téléchargement de la météo " + lUrl + " : " + lRequest.error);
                // On failure WeatherInfos keeps its previous data and WeatherUpdated is not
                // raised.
                yield break;
            }
            WeatherInfos.Instance.UpdateWeather(JSON.Parse(lRequest.downloadHandler.text));
        }
        // Raised only after a successful download, once the request has been disposed.
        WeatherUpdated?.Invoke(this, EventArgs.Empty);
    }

    public void Activate()
    {
        mView.SetActive(true);
    }

    public void Deactivate()
    {
        mView.SetActive(false);
    }

    public bool SetMode(int pMode)
    {
        // Any mode is accepted without changing anything.
        return true;
    }

    public void UpdateModule()
    {
        DownloadWeather(ConfigurationManager.TabCoord, LanguageManager.CurrentLanguage);
    }

    public void UpdateLanguage()
    {
        DownloadWeather(ConfigurationManager.TabCoord, LanguageManager.CurrentLanguage);
    }
}
