/*
 * Drives a collapsible weather panel: a narrow strip of current values and a body with the city, a
 * temperature chart and four daily forecasts. Awake caches child components by fixed hierarchy
 * paths and builds the open and close animation lists, and Start hooks the header button and
 * launches the refresh loop. UpdateInfo reads WeatherInfos; it polls every 2 s until
 * CurrentWeather exists, then refreshes every 60 s, filling the body only while it is active.
 * Opening the panel restarts that loop so the body is filled at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;

public class WeatherMenu_Right : MonoBehaviour
{
    /// <summary>
    /// Set while an open or close runs, so further clicks are ignored until it clears.
    /// </summary>
    bool isAnimating = false;
    /// <summary>
    /// Handle of the latest UpdateInfo run, kept so that opening the panel can stop it before
    /// starting a new one.
    /// </summary>
    Coroutine updateCoroutine;
    Style WeatherStyle;

    Image QuickInfos_ArrowIcon;
    Image QuickInfo_Main;
    Text QuickInfo_Temp;
    Text QuickInfo_Wind;
    RectTransform QuickInfo_WindRot;

    GameObject Body;
    GameObject ProfilMeteo;
    Text Title;
    Text TitleDate;
    Text Description;

    Text Previsions_D1_day;
    Image Previsions_D1_icon;
    Text Previsions_D1_temp;
    Text Previsions_D2_day;
    Image Previsions_D2_icon;
    Text Previsions_D2_temp;
    Text Previsions_D3_day;
    Image Previsions_D3_icon;
    Text Previsions_D3_temp;
    Text Previsions_D4_day;
    Image Previsions_D4_icon;
    Text Previsions_D4_temp;

    void Awake()
    {
        // find elements
        WeatherStyle = Style.GetStyle("WeatherModule");
        // Every lookup uses a fixed child path; a renamed or moved child makes Find return null,
        // and the GetComponent call that follows then throws.
        QuickInfos_ArrowIcon = transform.Find("Iceberg/Arrow/Image").GetComponent<Image>();
        var content = transform.Find("Iceberg/QuickInfos");
        QuickInfo_Main = content.Find("Main").GetComponentInChildren<Image>();
        QuickInfo_Temp = content.Find("Temp").GetComponentInChildren<Text>();
        QuickInfo_Wind = content.Find("Wind").GetComponentInChildren<Text>();
        QuickInfo_WindRot = content.Find("Wind/Vertical/Rose/Direction").GetComponentInChildren<RectTransform>();

        Body = transform.Find("Body").gameObject;
        ProfilMeteo = Body.transform.Find("Profil/ProfilMeteo").gameObject;
        Title = Body.transform.Find("Header/Title").GetComponent<Text>();
        TitleDate = Body.transform.Find("Header/Date").GetComponent<Text>();
        Description = Body.transform.Find("Description").GetComponent<Text>();

        var next = Body.transform.Find("Previsions/Tomorrow");
        Previsions_D1_day = next.Find("Text").GetComponent<Text>();
        Previsions_D1_icon = next.Find("Icon").GetComponent<Image>();
        Previsions_D1_temp = next.Find("Temp").GetComponent<Text>();

        var next2 = Body.transform.Find("Previsions/DayAfterTomorrow");
        Previsions_D2_day = next2.Find("Text").GetComponent<Text>();
        Previsions_D2_icon = next2.Find("Icon").GetComponent<Image>();
        Previsions_D2_temp = next2.Find("Temp").GetComponent<Text>();

        var next3 = Body.transform.Find("Previsions/D+3");
        Previsions_D3_day = next3.Find("Text").GetComponent<Text>();
        Previsions_D3_icon = next3.Find("Icon").GetComponent<Image>();
        Previsions_D3_temp = next3.Find("Temp").GetComponent<Text>();

        var next4 = Body.transform.Find("Previsions/D+4");
        Previsions_D4_day = next4.Find("Text").GetComponent<Text>();
        Previsions_D4_icon = next4.Find("Icon").GetComponent<Image>();
        Previsions_D4_temp = next4.Find("Temp").GetComponent<Text>();



        // Set animation
        //-------------

        Vector2 openSize = new Vector2(800, 0);
        // Opening rotates the arrow to 180° and sizes this rect to (800, 0); closing turns the
        // arrow back to 0° and sizes the rect to (150, 0). Each animation takes 0.2 s, the same
        // time OnOpen and OnClose wait.
        Vector2 closeSize = new Vector2(150, 0);

        Open.Add(new UIAnim_Rotation(0.2f, QuickInfos_ArrowIcon.GetComponent<RectTransform>(), new Vector3(0, 0, 180), InterpolationType.Lerp));
        Close.Add(new UIAnim_Rotation(0.2f, QuickInfos_ArrowIcon.GetComponent<RectTransform>(), new Vector3(0, 0, 0), InterpolationType.Lerp));

        Open.Add(new UIAnim_ChangeSize(0.2f, GetComponent<RectTransform>(), openSize, InterpolationType.Lerp));
        Close.Add(new UIAnim_ChangeSize(0.2f, GetComponent<RectTransform>(), closeSize, InterpolationType.Lerp));
    }

    private void Start()
    {
        // Body starts hidden, so the first UpdateInfo run fills only the quick infos.
        transform.Find("Iceberg").GetComponent<Button>().onClick.AddListener(() => { OpenCloseWeatherPanel(); });
        Body.SetActive(false);
        updateCoroutine = StartCoroutine(UpdateInfo());
    }

    /// <summary>
    /// Each run waits and then starts a fresh UpdateInfo coroutine instead of looping, storing its
    /// handle so OpenCloseWeatherPanel can stop the pending one.
    /// </summary>
    IEnumerator UpdateInfo()
    {
        if (WeatherInfos.CurrentWeather != null)
        {
            #region Quick Infos
            QuickInfo_Main.sprite = WeatherInfos.GetIcon();
            QuickInfo_Temp.text = WeatherInfos.GetTemp();
            QuickInfo_Wind.text = WeatherInfos.GetWind();
            QuickInfo_WindRot.localRotation = WeatherInfos.GetWindRot();
            // Once real data is shown, any RotationLoader left on the icon is removed and the icon
            // is set back upright.
            if (QuickInfo_Main.GetComponent<RotationLoader>() != null)
            {
                Destroy(QuickInfo_Main.GetComponent<RotationLoader>());
                QuickInfo_Main.GetComponent<RectTransform>().rotation = Quaternion.identity;
            }
            #endregion
            #region Menu
            if (Body.activeSelf)
            {
                // Day names and the date use the culture named by the current language code, so
                // GetCultureInfo needs that code to be a valid culture name.
                CultureInfo lCulture = CultureInfo.GetCultureInfo(LanguageManager.CurrentLanguage);
                Title.text = WeatherInfos.CurrentWeather.cityName;
                TitleDate.text = DateTime.Now.ToString("dddd dd : HH:mm", lCulture);
                Description.text = WeatherInfos.CurrentWeather.GetClosestWeather(DateTime.Now).ToString();

                //---
                // Weather day progress
                //---
                List<WeatherInfos.Weather> pList = new List<WeatherInfos.Weather>();

                // The chart uses the first five stored entries, so CurrentWeather.weathers must
                // hold at least five or the indexer throws.
                for (int i = 0; i < 5; i++)
                    pList.Add(WeatherInfos.CurrentWeather.weathers[i]);

                // The graph is drawn in white with no markup sprite.
                WeatherInfos.Instance.CreateWeatherGraph(Body.transform.Find("Profil/ProfilMeteo").gameObject,
                    Color.white, null, Color.white, pList);
                //---
                //Weather Next days
                //---
                DateTime _pDate = DateTime.Now.AddDays(1);
                // Each forecast slot shows the stored entry closest to the same clock time 1, 2, 3
                // or 4 days ahead; e.g. at 14:00 the first slot uses the entry nearest 14:00
                // tomorrow.
                var pW = WeatherInfos.CurrentWeather.GetClosestWeather(_pDate);
                Previsions_D1_day.text = _pDate.ToString("dddd", lCulture);
                Previsions_D1_icon.sprite = WeatherInfos.GetIcon(pW);
                if (Previsions_D1_icon.GetComponent<RotationLoader>() != null)
                {
                    Destroy(Previsions_D1_icon.GetComponent<RotationLoader>());
                    Previsions_D1_icon.GetComponent<RectTransform>().rotation = Quaternion.identity;
                }
                Previsions_D1_temp.text = WeatherInfos.GetTemp(pW);

                _pDate = DateTime.Now.AddDays(2);
                pW = WeatherInfos.CurrentWeather.GetClosestWeather(_pDate);
                Previsions_D2_day.text = _pDate.ToString("dddd", lCulture);
                Previsions_D2_icon.sprite = WeatherInfos.GetIcon(pW);
                if (Previsions_D2_icon.GetComponent<RotationLoader>() != null)
                {
                    Destroy(Previsions_D2_icon.GetComponent<RotationLoader>());
                    Previsions_D2_icon.GetComponent<RectTransform>().rotation = Quaternion.identity;
                }
                Previsions_D2_temp.text = WeatherInfos.GetTemp(pW);

                _pDate = DateTime.Now.AddDays(3);
                pW = WeatherInfos.CurrentWeather.GetClosestWeather(_pDate);
                Previsions_D3_day.text = _pDate.ToString("dddd", lCulture);
                Previsions_D3_icon.sprite = WeatherInfos.GetIcon(pW);
                if (Previsions_D3_icon.GetComponent<RotationLoader>() != null)
                {
                    Destroy(Previsions_D3_icon.GetComponent<RotationLoader>());
                    Previsions_D3_icon.GetComponent<RectTransform>().rotation = Quaternion.identity;
                }
                Previsions_D3_temp.text = WeatherInfos.GetTemp(pW);

                _pDate = DateTime.Now.AddDays(4);
                pW = WeatherInfos.CurrentWeather.GetClosestWeather(_pDate);
                Previsions_D4_day.text = _pDate.ToString("dddd", lCulture);
                Previsions_D4_icon.sprite = WeatherInfos.GetIcon(pW);
                if (Previsions_D4_icon.GetComponent<RotationLoader>() != null)
                {
                    Destroy(Previsions_D4_icon.GetComponent<RotationLoader>());
                    Previsions_D4_icon.GetComponent<RectTransform>().rotation = Quaternion.identity;
                }
                Previsions_D4_temp.text = WeatherInfos.GetTemp(pW);
            }
            #endregion
            // CurrentWeather is present, so the next refresh comes in 60 s.
            yield return new WaitForSeconds(60f);
            updateCoroutine = StartCoroutine(UpdateInfo());
        }
        else
        {
            // No data yet, so it retries every 2 s.
            yield return new WaitForSeconds(2f);
            updateCoroutine = StartCoroutine(UpdateInfo());
        }
    }

    /// <summary>
    /// Toggles the panel and ignores clicks while isAnimating is set. When opening, OnOpen
    /// activates Body synchronously before its first yield, so the UpdateInfo started right after
    /// sees the body active and fills it at once instead of up to 60 s later.
    /// </summary>
    public void OpenCloseWeatherPanel()
    {
        if (isAnimating == false)
        {
            isAnimating = true;

            if (Body.activeSelf)
            {
                StartCoroutine(OnClose());
            }
            else
            {
                StartCoroutine(OnOpen());
                StopCoroutine(updateCoroutine);
                updateCoroutine = StartCoroutine(UpdateInfo());
            }
        }
    }

    /// <summary>
    /// Animation lists filled in Awake and played by OnOpen and OnClose.
    /// </summary>
    List<UIAnimation> Open = new List<UIAnimation>();
    List<UIAnimation> Close = new List<UIAnimation>();

    /// <summary>
    /// Activates Body first so its contents are visible while the panel widens, starts every
    /// animation in parallel, then clears isAnimating after their 0.2 s.
    /// </summary>
    IEnumerator OnOpen()
    {
        Body.SetActive(true);

        for (int i = 0; i < Open.Count; i++)
        {
            StartCoroutine(Open[i].DoAnimation());
        }

        yield return new WaitForSeconds(0.2f);
        isAnimating = false;
    }
    /// <summary>
    /// Plays the close animations in parallel and passes Body to Utils.HideShowGameobject with
    /// false and the same 0.2 s, then clears isAnimating.
    /// </summary>
    IEnumerator OnClose()
    {
        for (int i = 0; i < Close.Count; i++)
        {
            StartCoroutine(Close[i].DoAnimation());
        }

        StartCoroutine(Utils.HideShowGameobject(Body, false, 0.2f));
        yield return new WaitForSeconds(0.2f);
        isAnimating = false;
    }

}
