/*
 * Shows current weather and a multi-day forecast in a panel that switches between compact and
 * expanded sizes. Jalrobex_WeatherStyle declares the style entries that the widget reads from the
 * style named Jalrobex_Weather. Init must run first: it finds child UI by path, builds one
 * forecast slot per Forecast child, and subscribes UpdateInfo to the module's WeatherUpdated
 * event, which then fills both panels. Update rewrites the date text every frame, and clicks run
 * an animated switch between the two sizes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Globalization;

public class Jalrobex_WeatherStyle : InfosEnum
{
	/// <summary>
	/// Each static instance names one style entry with its value type and description.
	/// GetRefClassName ties these entries to the widget's style.
	/// </summary>
	public static Jalrobex_WeatherStyle IconBgColor = new Jalrobex_WeatherStyle("Jalrobex_Weather_IconBgColor", InfosType.Color, "Couleur de fond des blocs des jours suivants");
    public static Jalrobex_WeatherStyle lineColor = new Jalrobex_WeatherStyle("Jalrobex_Weather_profil-line-color", InfosType.Color, "Couleur de la ligne du profil");
    public static Jalrobex_WeatherStyle markupImg = new Jalrobex_WeatherStyle("Jalrobex_Weather_markupImg", InfosType.Image, "Puce affichée sur le graphe");
    public static Jalrobex_WeatherStyle markupColor = new Jalrobex_WeatherStyle("Jalrobex_Weather_markupColor", InfosType.Color, "Couleur de la puce affichée sur le graphe");
    public static Jalrobex_WeatherStyle Position = new Jalrobex_WeatherStyle("Jalrobex_Weather_position", InfosType.Vector2, "Position du bloc, à partir du top right");

    public override EnumerationType GetEnumType()
    {
        return EnumerationType.Style;
    }

    public override string GetRefClassName()
    {
        return "Jalrobex_Weather";
    }

    public override MenuType GetMenuType()
    {
        return MenuType.Other;
    }

    public Jalrobex_WeatherStyle(string name, InfosType type, string desc) : base(name, type, desc, null)
    {
    }
}
public class Jalrobex_Weather : MonoBehaviour, IWeatherMenu
{
	private Image WeatherIcon;
    private Text Temp;
    private Text City;
    private Text DateTxt;

    private List<ForecastInfos> forecastInfo = new List<ForecastInfos>();
    private RectTransform SimpleInfos;
    private RectTransform FullInfos;
    private bool isSimpleView = true;
    private bool isAnimating;

    private Style currentStyle;

    public void Init(WeatherModule module)
    {
        currentStyle = Style.GetStyle("Jalrobex_Weather");
        SimpleInfos = transform.Find("SimpleInfos").GetComponent<RectTransform>();
        FullInfos = transform.Find("FullInfos").GetComponent<RectTransform>();
        // Both panels stay hidden until the first weather update that has data.
        SimpleInfos.gameObject.SetActive(false);
        FullInfos.gameObject.SetActive(false);

        module.WeatherUpdated += UpdateInfo;

        WeatherIcon = transform.Find("SimpleInfos/WeatherIcon").GetComponent<Image>();
        Temp = transform.Find("SimpleInfos/Temp").GetComponent<Text>();
        City = transform.Find("SimpleInfos/City").GetComponent<Text>();
        DateTxt = transform.Find("FullInfos/Date").GetComponent<Text>();

        var t = transform.Find("FullInfos/Forecast");
        // One slot is built per child, so the number of forecast days shown equals the child
        // count.
        for(int i = 0; i < t.childCount; i++)
        {
            forecastInfo.Add(new ForecastInfos(t.GetChild(i)));
            t.transform.GetChild(i).GetComponent<Image>().color = currentStyle.GetColor(Jalrobex_WeatherStyle.IconBgColor);
        }

        GetComponent<RectTransform>().anchoredPosition3D = currentStyle.GetVec3(Jalrobex_WeatherStyle.Position);

        transform.Find("InvisibleButton").GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
    }

    private void Update()
    {
        UpdateDate();
    }

    private void UpdateDate()
    {
        // Formatted in the current language, then lower-cased and title-cased so that day and
        // month names start with a capital.
        DateTxt.text = DateTime.Now.ToString("dddd d MMMM\nHH:mm", CultureInfo.GetCultureInfo(LanguageManager.CurrentLanguage));
        DateTxt.text = CultureInfo.GetCultureInfo(LanguageManager.CurrentLanguage).TextInfo.ToTitleCase(DateTxt.text.ToLower());
    }

    private void UpdateInfo(object sender, EventArgs e)
    {
        // With no current weather, nothing changes and the panels keep their previous state.
        if (WeatherInfos.CurrentWeather != null)
        {
            SimpleInfos.gameObject.SetActive(true);
            FullInfos.gameObject.SetActive(true);
            WeatherIcon.sprite = WeatherInfos.GetIcon();
            Temp.text = Mathf.RoundToInt(WeatherInfos.GetTempFloat()) + "°";
            City.text = WeatherInfos.CurrentWeather.cityName;
            var graphList = new List<WeatherInfos.Weather>();
            // The graph uses the first five entries in list order, whatever their dates, so the
            // list needs at least five entries.
            for (int i = 0; i < 5; i++)
            {
                graphList.Add(WeatherInfos.CurrentWeather.weathers[i]);
            }
            WeatherInfos.Instance.CreateWeatherGraph(transform.Find("FullInfos/WeatherProfile").gameObject, currentStyle.GetColor(Jalrobex_WeatherStyle.lineColor), currentStyle.GetSprite(Jalrobex_WeatherStyle.markupImg), currentStyle.GetColor(Jalrobex_WeatherStyle.markupColor), graphList);

            for (int i = 0; i < forecastInfo.Count; i++)
            {
                // Slot i shows the day i+1 days from now. Its icon comes from the entry closest to
                // this time on that day, and its minimum and maximum come from the entries with
                // that calendar date.
                var date = DateTime.Now.AddDays(i + 1);
                var MainWeather = WeatherInfos.CurrentWeather.GetClosestWeather(date);

                forecastInfo[i].Day.text = date.ToString("dddd d", CultureInfo.GetCultureInfo(LanguageManager.CurrentLanguage));
                forecastInfo[i].Day.text = CultureInfo.GetCultureInfo(LanguageManager.CurrentLanguage).TextInfo.ToTitleCase(forecastInfo[i].Day.text);

                forecastInfo[i].Icon.sprite = WeatherInfos.GetIcon(MainWeather);
                var weatherlist = new List<WeatherInfos.Weather>();
                for (int j = 0; j < WeatherInfos.CurrentWeather.weathers.Count; j++)
                {
                    if (WeatherInfos.CurrentWeather.weathers[j].Date.Date == date.Date)
                    {
                        weatherlist.Add(WeatherInfos.CurrentWeather.weathers[j]);
                    }
                }
                var (minTemp, maxTemp) = WeatherInfos.GetMinimumMaximumTemp(weatherlist);

                forecastInfo[i].TempMin.text = Mathf.RoundToInt(minTemp) + "°";
                forecastInfo[i].TempMax.text = Mathf.RoundToInt(maxTemp) + "°";
            }
        }
    }

    private void OnClick()
    {
        // Clicks during a transition are ignored.
        if (!isAnimating)
        {
            isAnimating = true;
            StartCoroutine(SwitchView());
        }
    }

    private IEnumerator SwitchView()
    {
        var transi = 0.2f;
        // The target is the other panel's size: the full size when expanding, the simple size when
        // collapsing.
        var size = isSimpleView ? FullInfos.sizeDelta : SimpleInfos.sizeDelta;

        var anim = new UIAnim_Group(false, 0f);
        // The more icon fades out when expanding and back in when collapsing, over 0.2 s alongside
        // the resize.
        anim.AddAnimation(new UIAnim_ChangeColor(transform.Find("SimpleInfos/MoreIcon").GetComponent<RectTransform>(), transi, new Color(1f, 1f, 1f, isSimpleView ? 0 : 1)));
        anim.AddAnimation(new UIAnim_ChangeSize(transi, GetComponent<RectTransform>(), size));

        yield return StartCoroutine(anim.DoAnimation());
        // The view flag and the click lock change only after the animation finishes.
        isSimpleView = !isSimpleView;
        isAnimating = false;
    }

    /// <summary>
    /// Holds the Text, Icon, TempMin and TempMax children of one forecast block.
    /// </summary>
    private class ForecastInfos
    {
        public Text Day { get; set; }
        public Text TempMin { get; set; }
        public Text TempMax { get; set; }
        public Image Icon { get; set; }

        public ForecastInfos(Transform father)
        {
            Day = father.Find("Text").GetComponent<Text>();
            Icon = father.Find("Icon").GetComponent<Image>();
            TempMin = father.Find("TempMin").GetComponent<Text>();
            TempMax = father.Find("TempMax").GetComponent<Text>();
        }
    }
}
