using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evlarel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The weather: the forecast served for the run (40 entries every 3 h from this hour), downloaded at the start by WeatherModule
/// and shown by the template's view Jalrobex_Weather; the rules of WeatherInfos.
/// </summary>
public class WeatherTests
{
    private static readonly string[] sIcons = { "01d", "02n", "03d", "04n", "09d", "10d", "11n", "13d", "50d" };
    private static DateTime sFirst;

    // Temperatures with decimals .3 / .8 so that every rounding is plain; min / max around each
    private static double Temp(int i) { return 10.3 + (i * 7 % 11) * 2.5; }
    private static DateTime Date(int i) { return sFirst.AddHours(3 * i); }

    public static void PrepareData()
    {
        // Entries start at the top of this hour, so entry 0 is the closest one to now for the
        // whole hour.
        sFirst = DateTime.Today.AddHours(DateTime.Now.Hour);
        WriteForecast("Testville");
    }

    private static void WriteForecast(string pCity, int pWindDeg = 90)
    {
        // 40 entries 3 h apart cover 5 days. The invariant culture keeps '.' as the JSON decimal
        // separator. Wind speed is 1.5 + i, so entry 0 has 1.5 m/s.
        string lList = string.Join(",", Enumerable.Range(0, 40).Select(i => string.Format(CultureInfo.InvariantCulture,
            @"{{""dt"": {0}, ""main"": {{""temp"": {1}, ""temp_min"": {2}, ""temp_max"": {3}, ""humidity"": 60}}, ""weather"": [{{""main"": ""Clouds"", ""description"": ""nuageux"", ""icon"": ""{4}""}}],
            ""clouds"": {{""all"": 40}}, ""wind"": {{""speed"": {5}, ""deg"": {6}}}, ""rain"": {{""3h"": 0.5}}, ""snow"": {{""3h"": 0}}}}",
            new DateTimeOffset(Date(i)).ToUnixTimeSeconds(), Temp(i), Temp(i) - 2, Temp(i) + 3, sIcons[i % sIcons.Length], 1.5 + i, pWindDeg)));
        File.WriteAllText(Path.Combine(TestProgram.Www, "forecast.json"), @"{""city"": {""name"": """ + pCity
            + @""", ""country"": ""FR"", ""sunrise"": 1700028345, ""sunset"": 1700062201}, ""list"": [" + lList + "]}");
    }

    private static Transform View()
    {
        Jalrobex_Weather lView = BaseApplication.GetInstance().MainCanvas.GetComponentInChildren<Jalrobex_Weather>();
        Assert.NotNull(lView);
        return lView.transform;
    }

    private static string Text(string pPath)
    {
        return View().Find(pPath).GetComponent<Text>().text;
    }

    private static void Tap(RectTransform pTarget)
    {
        TestProgram.Tap(pTarget);
        // The asserts read the view half a second after the tap.
        StandIn.Run(0.5f);
    }

    [Fact]
    public void Start_ShowsTheServedForecast_AndAClickSwitchesSimpleAndFullView()
    {
        TestProgram.Start();
        Assert.True(View().Find("SimpleInfos").gameObject.activeSelf);
        // Temp(0) is 10.3, which is shown as "10°".
        Assert.Equal(Mathf.RoundToInt((float)Temp(0)) + "°", Text("SimpleInfos/Temp"));
        Assert.Equal("Testville", Text("SimpleInfos/City"));
        Assert.Equal("01d", View().Find("SimpleInfos/WeatherIcon").GetComponent<Image>().sprite.name);

        // The next day: min / max of the entries of that day, the icon of the entry closest to the same hour (24 h on)
        int[] lOfDay = Enumerable.Range(0, 40).Where(i => Date(i).Date == DateTime.Now.AddDays(1).Date).ToArray();
        Assert.Equal(Mathf.RoundToInt((float)lOfDay.Min(i => Temp(i) - 2)) + "°", Text("FullInfos/Forecast/Day1/TempMin"));
        Assert.Equal(Mathf.RoundToInt((float)lOfDay.Max(i => Temp(i) + 3)) + "°", Text("FullInfos/Forecast/Day1/TempMax"));
        // Entry 8 is 24 h after entry 0 and gets sIcons[8 % 9].
        Assert.Equal(sIcons[8], View().Find("FullInfos/Forecast/Day1/Icon").GetComponent<Image>().sprite.name);

        // The chart of the first 5 entries (12 h): x by hours; y places the rounded temperatures of the 3 curves on the range that the
        // chart's captions show (_Amplitude), inside it: for the served forecast, for 13 to 25 degrees and for -23 to -13 degrees
        Weather_ShaderChart lChart = View().Find("FullInfos/WeatherProfile").GetComponent<Weather_ShaderChart>();
        // Entry i is 3 * i hours into the 12 h, so x = i / 4.
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, lChart.m_Positions.Select(p => (float)Math.Round(p.x, 4)));
        foreach (float[] lBounds in new[] { null, new[] { 13f, 25f }, new[] { -23f, -13f } })
        {
            List<WeatherInfos.Weather> lInfo = WeatherInfos.CurrentWeather.weathers.Take(5).ToList();
            if (lBounds != null)
            {
                // These are five evenly spaced values: 13, 16, 19, 22, 25, then -23, -20.5, -18,
                // -15.5, -13.
                lInfo = Enumerable.Range(0, 5).Select(i => lBounds[0] + (lBounds[1] - lBounds[0]) * i / 4).Select((t, i) =>
                    new WeatherInfos.Weather(Date(i)) { temp = t, temp_min = t, temp_max = t }).ToList();
                WeatherInfos.Instance.CreateWeatherGraph(lChart.gameObject, Color.white, null, Color.white, lInfo);
            }
            Vector4 lRange = lChart.m_Material.GetVector("_Amplitude");
            var lCurves = new[] { lChart.m_Positions, lChart.m_PositionsMin, lChart.m_PositionsMax };
            for (int c = 0; c < 3; c++)
            {
                Assert.Equal(5, lCurves[c].Count);
                for (int i = 0; i < 5; i++)
                {
                    // The cast truncates toward zero: 16 + 0.5 gives 16, but -23 + 0.5 gives -22
                    // and -20.5 + 0.5 gives -20.
                    int lRounded = (int)((c == 0 ? lInfo[i].temp : c == 1 ? lInfo[i].temp_min : lInfo[i].temp_max) + 0.5f);
                    // y is the place inside the captions' range: temperature = z + y * (w - z), to
                    // 3 decimals.
                    Assert.Equal(lRounded, lRange.z + lCurves[c][i].y * (lRange.w - lRange.z), 3);
                    Assert.InRange(lCurves[c][i].y, 0f, 1f);
                }
            }
            // Only the positive bounds check the range itself. 13..25 spans 12 with 2.4 margins,
            // so 10.6 goes down to 10 and 27.4 up to 30.
            if (lBounds != null && lBounds[0] > 0)
            {
                // 20 % margins, the bottom down to a ten, the top up to a five
                Assert.Equal((10f, 30f), (lRange.z, lRange.w));
            }
        }

        // A click on the view opens the full view, another one closes it (the idle screen closed first)
        TestProgram.Module<DynamicScreenModule>().Deactivate();
        RectTransform lRoot = (RectTransform)View();
        Image lMore = View().Find("SimpleInfos/MoreIcon").GetComponent<Image>();
        Tap((RectTransform)View().Find("InvisibleButton"));
        // When open, the view takes the full view's size and the more icon is hidden. When closed,
        // it takes the simple view's size and the icon shows again.
        Assert.Equal(((RectTransform)View().Find("FullInfos")).sizeDelta, lRoot.sizeDelta);
        Assert.Equal(0f, lMore.color.a);
        Tap((RectTransform)View().Find("InvisibleButton"));
        Assert.Equal(((RectTransform)View().Find("SimpleInfos")).sizeDelta, lRoot.sizeDelta);
        Assert.Equal(1f, lMore.color.a);
    }

    [Fact]
    public void FailingDownload_KeepsTheViewsData_AndALaterDownloadShowsTheNewForecast()
    {
        TestProgram.Start();
        WeatherModule lModule = TestProgram.Module<WeatherModule>();
        int lUpdates = 0;
        EventHandler lCount = (s, e) => lUpdates++;
        lModule.WeatherUpdated += lCount;
        string lFile = Path.Combine(TestProgram.Www, "forecast.json");
        TextWriter lConsole = Console.Out;
        StringWriter lLog = new StringWriter();
        try
        {
            // Without the served file the download fails. The finally block puts the file back.
            File.Move(lFile, lFile + ".off");
            // The console is captured so the requested address can be read from the log.
            Console.SetOut(lLog);
            lModule.UpdateModule();
            Assert.True(StandIn.RunUntil(() => lLog.ToString().Contains("forecast.json"), 60));
            // Asked at the kiosk's position (Lambert 93 1000000, 6543000) in WGS84
            Match lAsked = Regex.Match(lLog.ToString(), @"forecast\.json\?lat=([0-9.]+)&lon=([0-9.]+)&lang=fr");
            Assert.Equal(45.92048, double.Parse(lAsked.Groups[1].Value, CultureInfo.InvariantCulture), 4);
            Assert.Equal(6.87228, double.Parse(lAsked.Groups[2].Value, CultureInfo.InvariantCulture), 4);
            StandIn.Run(1f);
            // A failed download raises no WeatherUpdated, and the view keeps the previous city and
            // temperature.
            Assert.Equal(0, lUpdates);
            Assert.Equal("Testville", Text("SimpleInfos/City"));
            Assert.Equal(Mathf.RoundToInt((float)Temp(0)) + "°", Text("SimpleInfos/Temp"));

            WriteForecast("Autreville");
            // The moved file is deleted here so the finally block does not move it over the new
            // forecast, since File.Move throws when the target exists.
            File.Delete(lFile + ".off");
            lModule.UpdateModule();
            Assert.True(StandIn.RunUntil(() => lUpdates == 1, 60));
            Assert.Equal("Autreville", Text("SimpleInfos/City"));
        }
        finally
        {
            Console.SetOut(lConsole);
            if (File.Exists(lFile + ".off"))
            {
                File.Move(lFile + ".off", lFile);
            }
            // This serves the Testville forecast again for the other tests. The wait is not
            // asserted, so the handler is removed whatever happened in the try.
            WriteForecast("Testville");
            lModule.UpdateModule();
            StandIn.RunUntil(() => lUpdates == 2, 60);
            lModule.WeatherUpdated -= lCount;
        }
        Assert.Equal("Testville", Text("SimpleInfos/City"));
    }

    [Fact]
    public void WeatherMenu_Right_TurnsItsArrowByTheWindDirection()
    {
        TestProgram.Start();
        WeatherModule lModule = TestProgram.Module<WeatherModule>();
        // The view of templates without their own, placed as WeatherModule places it
        GameObject lView = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("WeatherMenu_Right"));
        lView.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform, false);
        Transform lArrow = lView.transform.Find("Iceberg/QuickInfos/Wind/Vertical/Rose/Direction");
        bool lUpdated = false;
        EventHandler lOnUpdate = (s, e) => lUpdated = true;
        lModule.WeatherUpdated += lOnUpdate;
        try
        {
            // One step lets the view show the served wind of 90 degrees.
            StandIn.Step();
            Assert.Equal(90f, lArrow.localEulerAngles.z, 3);
            WriteForecast("Testville", 200);
            lModule.UpdateModule();
            Assert.True(StandIn.RunUntil(() => lUpdated, 60));
            // A tap on the quick infos opens the panel and shows the weather again
            TestProgram.Wake();
            Tap((RectTransform)lView.transform.Find("Iceberg"));
            // The arrow's angle follows the forecast's wind direction in degrees.
            Assert.Equal(200f, lArrow.localEulerAngles.z, 3);
        }
        finally
        {
            UnityEngine.Object.Destroy(lView);
            WriteForecast("Testville");
            // The flag is reset first, or the wait would end at once on the earlier update.
            lUpdated = false;
            lModule.UpdateModule();
            StandIn.RunUntil(() => lUpdated, 60);
            lModule.WeatherUpdated -= lOnUpdate;
        }
    }

    [Fact]
    public void WeatherInfos_ClosestWeather_DayMinMax_TempWindIcon_AndCityTextPerLanguage()
    {
        TestProgram.Start();
        DateTime lAt = new DateTime(2024, 3, 10, 6, 0, 0);
        var lData = new WeatherInfos.WeatherData { weathers = new List<WeatherInfos.Weather>() };
        for (int i = 0; i < 4; i++)
        {
            // Entries fall at 06:00, 09:00, 12:00 and 15:00. Minimums are -4, -1, 2, 5 and
            // maximums -1, -2, -1, -2, so the day's pair is (-4, -1).
            lData.weathers.Add(new WeatherInfos.Weather(lAt.AddHours(3 * i)) { temp = -1.5f + i, temp_min = -4 + 3 * i, temp_max = i % 2 == 0 ? -1 : -2, icon = "10n", wind_speed = 4.5f });
        }
        // One case a branch: an exact match (the search stops at the next, farther entry), past the last entry, no entry
        Assert.Same(lData.weathers[1], lData.GetClosestWeather(lAt.AddHours(3)));
        // A day on, past the last entry at 15:00, the last entry is the closest.
        Assert.Same(lData.weathers[3], lData.GetClosestWeather(lAt.AddDays(1)));
        Assert.Null(new WeatherInfos.WeatherData { weathers = new List<WeatherInfos.Weather>() }.GetClosestWeather(lAt));

        // Over a day: the lowest minimum and the highest maximum, below zero too
        Assert.Equal((-4f, -1f), WeatherInfos.GetMinimumMaximumTemp(lData.weathers));

        // The entry's text, at 15:00 on a 24-hour clock
        Assert.StartsWith("Le 10/03 à 15:00, il fera", lData.weathers[3].ToString());
        WeatherInfos.Weather lWeather = lData.weathers[0];
        // A float turns into text through the current culture, so the expected text is built the
        // same way.
        Assert.Equal(-1.5f + " °C", WeatherInfos.GetTemp(lWeather));
        Assert.Equal(4.5f + " m/s", WeatherInfos.GetWind(lWeather));
        // The "10n" entry is expected to show the sprite named "10d", and an unknown code gives
        // null.
        Assert.Equal("10d", WeatherInfos.GetIcon(lWeather).name);
        lWeather.icon = "99d";
        Assert.Null(WeatherInfos.GetIcon(lWeather));
        // Without a weather: the served one closest to now
        Assert.Equal((float)Temp(0) + " °C", WeatherInfos.GetTemp());
        Assert.Equal(1.5f + " m/s", WeatherInfos.GetWind());
        Assert.Equal("01d", WeatherInfos.GetIcon().name);

        // The city's text: sunrise and sunset of the served city in local time, in the kiosk's language
        WeatherInfos.WeatherData lCity = WeatherInfos.CurrentWeather;
        DateTime lRise = DateTimeOffset.FromUnixTimeSeconds(1700028345).LocalDateTime;
        DateTime lSet = DateTimeOffset.FromUnixTimeSeconds(1700062201).LocalDateTime;
        Assert.Equal("A  Testville en FR. le jour se lève à : " + lRise + " et se couche à : " + lSet, lCity.ToString());
        string lPath = Path.Combine(TestProgram.Root, "config-weather.json");
        // With only "en" listed, the city's text switches from French to English.
        File.WriteAllText(lPath, @"{""languages"": [""en""]}");
        ConfigurationManager.ChangeConfiguration(lPath);
        try
        {
            Assert.Equal("Here in Testville in FR. Dawn is at " + lRise + " and twilight is at " + lSet, lCity.ToString());
        }
        finally
        {
            ConfigurationManager.ChangeConfiguration("");
        }
    }
}
