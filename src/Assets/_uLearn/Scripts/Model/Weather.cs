/*
 * Parses forecast JSON into per-city WeatherData records that hold time-stamped Weather entries,
 * keeps them in a static dictionary keyed by city name, and answers UI queries from them.
 * UpdateWeather is the entry point: it builds a WeatherData from the "city" node, makes it
 * CurrentWeather, turns each "list" item into a Weather through CreateWeather, and stores the
 * result. The static getters for temperature, wind and icon read either the entry they are given
 * or the entry of CurrentWeather closest to now, so CurrentWeather must be set before they are
 * called without an argument. CreateWeatherGraph maps a list of entries to normalized chart
 * coordinates on a Weather_ShaderChart component and renders its texture.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Evlarel;

public sealed class WeatherInfos
{
    /// <summary>
    /// Lazy singleton; with the constructor private, Instance is the only way to reach the instance
    /// methods UpdateWeather and CreateWeatherGraph.
    /// </summary>
    private static readonly Lazy<WeatherInfos> _lazy = new Lazy<WeatherInfos>(() => new WeatherInfos());
    public static Style currentStyle;

    public static WeatherInfos Instance { get { return _lazy.Value; } }
    private WeatherInfos()
    {
        
    }

    /// <summary>
    /// Maps icon codes to sprite keys of the WeatherModule style. Only day codes are listed, and
    /// GetIcon turns night codes into day codes before the lookup.
    /// </summary>
    static Dictionary<string, WeatherModuleStyle> icons = new Dictionary<string, WeatherModuleStyle>()
    {
        {"01d", WeatherModuleStyle._01d },
        {"02d", WeatherModuleStyle._02d },
        {"03d", WeatherModuleStyle._03d },
        {"04d", WeatherModuleStyle._04d },
        {"09d", WeatherModuleStyle._09d },
        {"10d", WeatherModuleStyle._10d },
        {"11d", WeatherModuleStyle._11d },
        {"13d", WeatherModuleStyle._13d },
        {"50d", WeatherModuleStyle._50d },
    };

    /// <summary>
    /// Cache keyed by WeatherData.cityName; when data for a city arrives again, its entry is
    /// replaced rather than duplicated.
    /// </summary>
    public static Dictionary<string, WeatherData> Weathers = new Dictionary<string, WeatherData>();
    /// <summary>
    /// Record from the most recent UpdateWeather call; the argument-less getters below read it.
    /// </summary>
    public static WeatherData CurrentWeather = null;


    /// <summary>
    /// Builds a record from a parsed response. CurrentWeather is assigned before the "list" check,
    /// so a response without a list still becomes CurrentWeather, with the empty entry list made by
    /// Setup, but it is not stored in Weathers.
    /// </summary>
    public void UpdateWeather(SimpleJSON.JSONNode weatherNode)
    {
        WeatherData pWeather = new WeatherData();
        pWeather.Setup(weatherNode["city"]);
        CurrentWeather = pWeather;
        SimpleJSON.JSONNode weatherlist = weatherNode["list"];
        if (weatherlist != null)
        {
            List<Weather> newWeathers = new List<Weather>();
            for (int i = 0; i < weatherlist.Count; i++)
            {
                // dt holds seconds since the Unix epoch; adding them to 1970-01-01 and converting
                // to local time gives the entry's date, e.g. 86400 becomes 1970-01-02 00:00 UTC
                // shifted into the local zone.
                int date = weatherlist[i]["dt"].AsInt;
                DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dateTime = dateTime.AddSeconds(date);
                newWeathers.Add(CreateWeather(dateTime.ToLocalTime(), weatherlist[i]));
            }
            // Entries keep the order of the response list; GetClosestWeather depends on that order
            // being ascending by date.
            CurrentWeather.weathers = newWeathers;
            if (Weathers.ContainsKey(CurrentWeather.cityName))
                Weathers[CurrentWeather.cityName] = CurrentWeather;
            else
                Weathers.Add(CurrentWeather.cityName, CurrentWeather);
        }            
    }
    /// <summary>
    /// Copies the fields of one list item into a new Weather. Each group is read only when its node
    /// is present, so an absent group such as "rain" or "snow" leaves the zeros set by the Weather
    /// constructor.
    /// </summary>
    Weather CreateWeather(DateTime pDate, SimpleJSON.JSONNode weatherlist)
    {
        Weather returnW = new Weather(pDate);
        var mainNode = weatherlist["main"];
        if (mainNode != null)
        {
            returnW.temp = mainNode["temp"].AsFloat;
            returnW.feels_like = mainNode["feels_like"].AsFloat;
            returnW.temp_min = mainNode["temp_min"].AsFloat;
            returnW.temp_max = mainNode["temp_max"].AsFloat;
            returnW.humidity = mainNode["humidity"].AsFloat;
            returnW.grnd_level = mainNode["grnd_level"].AsFloat;
        }
        // Only the first element of the "weather" array feeds the text and icon fields.
        var conditionNode = weatherlist["weather"][0];
        if (conditionNode != null)
        {
            returnW.main = conditionNode["main"].Value;
            returnW.description = conditionNode["description"].Value;
            returnW.icon = conditionNode["icon"].Value;
        }
        var cloudsNode = weatherlist["clouds"];
        if (cloudsNode != null)
        {
            returnW.cloud_density = cloudsNode["all"].AsFloat;
        }
        var windNode = weatherlist["wind"];
        if (windNode != null)
        {
            returnW.wind_speed = windNode["speed"].AsFloat;
            returnW.wind_deg = windNode["deg"].AsFloat;
        }
        var rainNode = weatherlist["rain"];
        if (rainNode != null)
        {
            // Rain and snow volumes are both read from the "3h" key of their nodes.
            returnW.rain_volume = rainNode["3h"].AsFloat;
        }
        var snowNode = weatherlist["snow"];
        if (snowNode != null)
        {
            returnW.snow_volume = snowNode["3h"].AsFloat;
        }
        return returnW;
    }

    /// <summary>
    /// Asks the WeatherModule, obtained through BaseApplication.GetModule, to fetch data only when
    /// Weathers has no entry under the name GPSToCityName derives from coords. If that name already
    /// has an entry, nothing is requested.
    /// </summary>
    public static void DownloadWeather(DateTime pDate, GPSCoords coords, string lang = null)
    {
        if (!WeatherExist(GPSToCityName(coords)))
        {
            WeatherModule pModule;
            BaseApplication.GetModule(out pModule);
            pModule.DownloadWeather(coords, lang);
        }       
    }

    /// <summary>
    /// Resolves the cache key. A null coordinate means the current city's name, which dereferences
    /// CurrentWeather; any given coordinate maps to the single key "gps".
    /// </summary>
    private static string GPSToCityName(GPSCoords? coords)
    {
        if (coords == null)
            return CurrentWeather.cityName;
        else
            return "gps";
    }

    public static bool WeatherExist(string city)
    {
        if (!Weathers.ContainsKey(city))
            return false;
        return true;
    }

    public static Weather GetWeather(DateTime pDate, GPSCoords coords)
    {
        return GetWeather(pDate, GPSToCityName(coords));  
    }
    /// <summary>
    /// Returns the entry closest to pDate for the named city, or null when that name has never been
    /// stored.
    /// </summary>
    public static Weather GetWeather(DateTime pDate, string cityname)
    {
        if (Weathers.ContainsKey(cityname))
        {
            return Weathers[cityname].GetClosestWeather(pDate);
        }
        return null;
    }
    /// <summary>
    /// Appends " °C" to a temperature. Without an argument it uses the entry of CurrentWeather
    /// nearest DateTime.Now, so CurrentWeather must be set and must hold at least one entry.
    /// </summary>
    public static string GetTemp(Weather current = null)
    {
        string value = null;
        if (current == null)
            value = CurrentWeather.GetClosestWeather(DateTime.Now).temp + " °C";
        else
            value = current.temp + " °C";
        return value;
    }
    public static float GetTempFloat(Weather current = null)
    {
        // float.MinValue is only a starting value; both branches overwrite it.
        float value = float.MinValue;
        if (current == null)
            value = CurrentWeather.GetClosestWeather(DateTime.Now).temp;
        else
            value = current.temp;
        return value;
    }
    public static string GetWind(Weather current = null)
    {
        string value = null;
        if (current == null)
            value = CurrentWeather.GetClosestWeather(DateTime.Now).wind_speed + " m/s";
        else
            value = current.wind_speed + " m/s";
        return value;
    }
    /// <summary>
    /// Turns the wind direction in degrees into a rotation about the Z axis, which lies in the
    /// screen plane for a UI element; e.g. wind_deg 90 gives Euler(0, 0, 90).
    /// </summary>
    public static Quaternion GetWindRot(Weather current = null)
    {
        Quaternion value = Quaternion.identity;
        if (current == null)
            value = Quaternion.Euler(0, 0, CurrentWeather.GetClosestWeather(DateTime.Now).wind_deg);
        else
            value = Quaternion.Euler(0, 0, current.wind_deg);
        return value;
    }
    /// <summary>
    /// Picks the sprite for an entry's icon code. Every 'n' is replaced by 'd' so night codes fall
    /// onto day codes, and a code missing from icons yields null. The closest-to-now lookup on
    /// CurrentWeather runs before the argument check, so CurrentWeather must be set even when
    /// current is given.
    /// </summary>
    public static Sprite GetIcon(Weather current = null)
    {
        Style style = Style.GetStyle("WeatherModule");
        Sprite returnIcon = null;
        string pName = CurrentWeather.GetClosestWeather(DateTime.Now).icon.Replace('n', 'd');
        if (current != null)
            pName = current.icon.Replace('n', 'd');
        if (icons.ContainsKey(pName))
            returnIcon = style.GetSprite(icons[pName]) ;
        return returnIcon;
    }

    /// <summary>
    /// Scans temp_max and temp_min over all entries; for an empty list the result stays
    /// (float.MaxValue, float.MinValue).
    /// </summary>
    public static (float min, float max) GetMinimumMaximumTemp(List<Weather> pInfo)
    {
        float min = float.MaxValue;
        float max = float.MinValue;
        // for all entries
        for (int j = 0; j < pInfo.Count; j++)
        {
            max = Math.Max(pInfo[j].temp_max, max);
            min = Math.Min(pInfo[j].temp_min, min);
        }
        return (min, max);
    }

    /// <summary>
    /// Configures the chart on ProfilMeteo and fills its point lists. Without pInfo it charts a
    /// copy of CurrentWeather.weathers. The list must hold at least one entry, because the first
    /// and last entries are indexed directly. The x axis is time scaled to 0..1 over the span of
    /// the list, and the y axis is temperature scaled to 0..1 over a rounded range.
    /// </summary>
    public void CreateWeatherGraph(GameObject ProfilMeteo, Color curveColor, Sprite markupChart, Color markupColor, List<Weather> pInfo = null)
    {
        var chart = ProfilMeteo.GetComponent<Weather_ShaderChart>();
        if (chart == null)
            chart = ProfilMeteo.AddComponent<Weather_ShaderChart>();
        //--------------------------------------
        if (pInfo == null)
        {
            pInfo = new List<Weather>();
            for (int i = 0; i < CurrentWeather.weathers.Count; i++)
            {
                pInfo.Add(CurrentWeather.weathers[i]);
            }
        }
        //--------------------------------------

        int newSegmentX = 2;
        int newSegmentY = 5;


        // A material already on the chart is reused, so repeated calls do not create a new one
        // each time.
        Material material = chart.m_Material != null ? chart.m_Material : new Material(Shader.Find("Unlit/Weather_ShaderChart"));
        chart.m_Material = material;
        chart.m_LineType = Weather_ShaderChart.LineType.CubicSpline;
        chart.m_DrawLineType = Weather_ShaderChart.DrawLineType.DrawLine1;
        chart.m_UseTransparency = true;
        chart.m_XRes = 2048;
        chart.m_YRes = 2048;
        chart.m_TextDeltaX = 0.12f;
        chart.m_TextDeltaY = 0.11f;
        chart.markersLabelsFontSize = 14;
        chart.m_RotX = 0;
        chart.m_RenderingZone = ProfilMeteo.GetComponent<RectTransform>();



        chart.m_UseCurveReduction = false;
        material.SetColor("_CurveColor", curveColor);


        var image = ProfilMeteo.GetComponent<UnityEngine.UI.Image>();
        var rect = image.GetPixelAdjustedRect();
        // Passes the shader the reciprocal pixel size and the pixel size of the image's rect; e.g.
        // a 400x200 rect gives (0.0025, 0.005, 400, 200).
        material.SetVector("_ImageTexelSize", new Vector4(1.0f / rect.width, 1.0f / rect.height, rect.width, rect.height));
        // find min/max
        var (minTemp, maxTemp) = GetMinimumMaximumTemp(pInfo);
        // Span of the list in hours, used to normalize x; e.g. entries every 3 h from 09:00 to
        // 21:00 give 12.
        float pLong = (float)(pInfo[pInfo.Count - 1].Date - pInfo[0].Date).TotalHours;
        float extendY;
        float minY;
        float maxY;
        // up/down + margins
        extendY = (maxTemp - minTemp) * 0.2f;
        // Worked example with minTemp 4 and maxTemp 14: extendY is 2, minY becomes 2 and maxY 16.
        // The next two lines floor minY to a multiple of 10 and then of 5, giving 0. Later maxY is
        // rounded up to 20, so delta is 20.
        minY = Mathf.Max(-20, minTemp - extendY);
        maxY = maxTemp + extendY;

        minY = Mathf.Max(-20, Mathf.Floor(minY / 10f) * 10);
        minY = Mathf.Max(-20, Mathf.Floor(minY / 5f)) * 5;
        // This can only trigger when the -20 clamp cut off colder values; e.g. minTemp -25 leaves
        // minY at -20, which then drops to -70.
        if (minY > minTemp)
            minY -= 50;
        if (maxY < maxTemp)
            maxY += 10;
        // reset the range if it is empty
        if (maxY - minY <= 0)
        {
            // Fallback range without rounding, with minY kept at or above 0 rather than -20.
            minY = Mathf.Max(0, minTemp - extendY);
            maxY = maxTemp + extendY;
        }


        if (chart)
        {
            // set the material
            //-----------------------------------------
            if (image.material != chart.m_Material)
                image.material = chart.m_Material;

            //-----------------------------------------
            // generate the graph, in chart space
            chart.m_Positions.Clear();
            chart.m_PositionsMax.Clear();
            chart.m_PositionsMin.Clear();
            chart.m_Pos.Clear();
            float pos = 0;
            // maxY is rounded up to a multiple of 5 only here, after the fallback; delta is then
            // the full height of the y axis.
            maxY = Mathf.CeilToInt(maxY / 5F) * 5;
            float delta = maxY - minY;
            // Each temperature is rounded by adding 0.5 and truncating, which rounds half up for
            // non-negative values, and is then mapped to 0..1; e.g. 9.4 with minY 0 and delta 20
            // becomes 9, then 0.45.
            chart.m_Positions.Add(new Vector2(0, (((int)(pInfo[0].temp + 0.5f)) - minY) / delta));
            chart.m_PositionsMax.Add(new Vector2(0, (((int)(pInfo[0].temp_max + 0.5f)) - minY) / delta));
            chart.m_PositionsMin.Add(new Vector2(0, (((int)(pInfo[0].temp_min + 0.5f)) - minY) / delta));
            for (int i = 1; i < pInfo.Count; i++)
            {
                // x advances by each gap divided by the total span, so 3 h gaps over 12 h put the
                // points at 0, 0.25, 0.5, 0.75 and 1. m_Pos receives only these later positions,
                // never the first 0.
                pos += (float)(pInfo[i].Date - pInfo[i - 1].Date).TotalHours / pLong;
                chart.m_Positions.Add(new Vector2(pos, (((int)(pInfo[i].temp + 0.5f)) - minY) / delta));
                chart.m_PositionsMax.Add(new Vector2(pos, (((int)(pInfo[i].temp_max + 0.5f)) - minY) / delta));
                chart.m_PositionsMin.Add(new Vector2(pos, (((int)(pInfo[i].temp_min + 0.5f)) - minY) / delta));
                chart.m_Pos.Add(pos);
            }
            // x labels run from the first entry's hour to that hour plus the span, e.g. 9 to 21; y
            // runs from minY to maxY, with 2 and 5 as the segment counts.
            chart.SetAmplitud(pInfo[0].Date.Hour, pInfo[0].Date.Hour + pLong, minY, maxY, newSegmentX, newSegmentY);
            //set the graph captions
            chart.DrawCaptions("h", "°");
        }
        // create the overall texture in advance
        if (chart)
        {
            chart.CreateTexture(
                markupChart,
                markupColor
            );
            if (image)
            {
                // Marks the image dirty so the UI redraws it with the new material and texture.
                image.SetAllDirty();
            }
        }
    }

    /// <summary>
    /// Per-city record holding name, country, sunrise and sunset in local time, and the forecast
    /// entries in response order.
    /// </summary>
    public class WeatherData
    {
        public string cityName;
        public string country;

        public DateTime sunRise;
        public DateTime sunSet;

        public List<Weather> weathers;

        public void Setup(SimpleJSON.JSONNode city)
        {
            country = (string)city["country"];
            cityName = (string)city["name"];
            // sunrise and sunset are epoch seconds, converted the same way as the entry dates in
            // UpdateWeather.
            sunRise = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(city["sunrise"].AsDouble).ToLocalTime();
            sunSet = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(city["sunset"].AsDouble).ToLocalTime();
            weathers = new List<Weather>();
        }
        /// <summary>
        /// Returns the entry nearest pDate, or null when there are none. The scan stops at the
        /// first entry farther than the best so far, so the answer is right only for ascending
        /// dates; e.g. entries at 09:00, 12:00 and 15:00 with pDate 13:00 give gaps of 4 h, 1 h and
        /// 2 h, and 12:00 is returned on reaching 15:00. On equal gaps the earlier entry is kept.
        /// </summary>
        public Weather GetClosestWeather(DateTime pDate)
        {
            TimeSpan closestDif = default;
            if (weathers.Count == 0)
                return null;
            Weather pWeather = weathers[0];
            TimeSpan curSpan;
            for (int i = 0; i < weathers.Count; i++)
            {
                curSpan = weathers[i].Date - pDate;
                if (curSpan < TimeSpan.Zero)
                    curSpan = -curSpan;
                if ((i == 0)||(closestDif > curSpan))
                {
                    closestDif = curSpan;
                    pWeather = weathers[i];
                }
                else if (curSpan > closestDif)
                    return pWeather;
            }
            return pWeather;
        }

        public override string ToString()
        {
            string text = "";
            // The text depends on LanguageManager.CurrentLanguage: "en" gives an English sentence,
            // "es" an empty string, and any other value the French sentence. Dates appear in their
            // default string form.
            switch (LanguageManager.CurrentLanguage)
            {
                case "en":
                    text = "Here in " + cityName + " in " + country +
                    ". Dawn is at " + sunRise + " and twilight is at " + sunSet;
                    break;
                case "es":
                    text = "";
                    break;
                default:
                    text = "A  " + cityName + " en " + country +
                    ". le jour se lève à : " + sunRise + " et se couche à : " + sunSet;
                    break;
            }

            return text;
        }
    }
    /// <summary>
    /// One forecast entry at a local Date; any field absent from its JSON item keeps the zero or
    /// null set by the constructor.
    /// </summary>
    public class Weather
    {
        public DateTime Date;
        public string main;
        public string description;
        public string icon;

        public float temp;
        public float feels_like;
        public float temp_min;
        public float temp_max;
        public float grnd_level; //pressuere air sol (en hPa)

        public float cloud_density;

        public float humidity;

        public float wind_speed;
        public float wind_deg;

        public float rain_volume;
        public float snow_volume;

        public Weather(DateTime pDate)
        {
            Date = pDate;
            temp = 0;
            feels_like = 0;
            temp_min = 0;
            temp_max = 0;
            humidity = 0;
            grnd_level = 0;
            main = null;
            description = null;
            icon = null;
            cloud_density = 0;
            wind_speed = 0;
            wind_deg = 0;
            rain_volume = 0;
            snow_volume = 0;
        }

        public override string ToString()
        {
            // Builds a French sentence from the day/month, hour:minute, temperature, wind speed
            // and description.
            return String.Format("Le {0} à {1}, il fera {2}°C. avec un vent de {3} m/s. Le temps sera : {4}",
                Date.ToString("dd/MM"), Date.ToString("HH:mm"), temp, wind_speed, description);
        }
    }
}
