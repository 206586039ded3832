/*
 * Checks ConfigurationManager's getters against small config files that each test writes. It
 * covers decimals read both under the kiosks' French culture and under a dot-decimal one, built-in
 * defaults when keys are absent, and the season picked from two start dates. Every case goes
 * through WithConfig, which starts the test program, switches the configuration to the written
 * file, runs the checks, and switches away again in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// ConfigurationManager's getters on a config.json written here, under the French culture of the kiosks.
/// </summary>
public class ConfigurationTests
{
    /// <summary>
    /// Every call writes the same config-test.json, so a later call overwrites the earlier file
    /// before switching to it.
    /// </summary>
    private static void WithConfig(string pJson, Action pCheck)
    {
        TestProgram.Start();
        string lPath = Path.Combine(TestProgram.Root, "config-test.json");
        File.WriteAllText(lPath, pJson);
        ConfigurationManager.ChangeConfiguration(lPath);
        try
        {
            pCheck();
        }
        finally
        {
            // Runs even when a check throws, so the test file's values never stay in force for the
            // tests that follow.
            ConfigurationManager.ChangeConfiguration("");
        }
    }

    [Fact]
    public void Getters_ReadDecimalsLanguagesModulesAndCamLimits()
    {
        // The culture loop below relies on the run starting under the kiosks' culture, which each
        // pass puts back.
        Assert.Equal("fr-FR", CultureInfo.CurrentCulture.Name);
        // farPlane is a string with a comma and snowDarkness a string with a dot, while the other
        // decimals are JSON numbers; the expected floats are the same under each culture.
        WithConfig(@"{ ""nearPlane"": 0.5, ""farPlane"": ""2500,25"", ""snowGradientLength"": 0.75, ""snowHeightThreshold"": 1200.5, ""snowDarkness"": ""0.25"",
            ""povDistance"": 256, ""timeout"": 12.5,
            ""languages"": [""fr"", ""en""], ""data_urls_en"": [""http://a/1.json"", ""http://a/2.json""],
            ""POIModule"": false, ""WeatherModule"": true, ""coord"": [1000128, 6543256], ""offset"": [680000, 6863000],
            ""camRotation"": ""45, 10, 0"", ""resolution"": ""1920, 1080"", ""office_mail"": ""office@example.org"",
            ""cam_limit"": [[[1000000, 6543000], [1000128, 6543256]]] }", () =>
        {
            // The same values on the kiosks' culture and on a dot-decimal one, a decimal written with a dot or a comma
            CultureInfo lKiosk = Thread.CurrentThread.CurrentCulture;
            foreach (string lCulture in new[] { "fr-FR", "en-US" })
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(lCulture);
                try
                {
                    Assert.Equal(0.5f, ConfigurationManager.GetNearPlane());
                    Assert.Equal(2500.25f, ConfigurationManager.GetFarPlane());
                    Assert.Equal(new float?[] { 0.75f, 1200.5f, 0.25f }, new[] { ConfigurationManager.GetSnowGradientLength(), ConfigurationManager.GetSnowHeightThreshold(), ConfigurationManager.GetSnowDarkness() });
                }
                finally
                {
                    // Restored in finally on each pass, so a failed assertion under en-US does not
                    // leave the thread on that culture.
                    Thread.CurrentThread.CurrentCulture = lKiosk;
                }
            }
            // A configured povDistance of 256 is expected to read back as 2, compared to 4 decimal
            // places.
            Assert.Equal(2f, ConfigurationManager.GetPOVDist(), 4);
            Assert.Equal(12.5f, ConfigurationManager.Timeout);
            Assert.Equal(new[] { "fr", "en" }, ConfigurationManager.GetLanguages());
            Assert.Equal(new[] { "http://a/1.json", "http://a/2.json" }, ConfigurationManager.GetDataUrl("en"));
            Assert.False(ConfigurationManager.GetModuleActivation("POIModule"));
            Assert.True(ConfigurationManager.GetModuleActivation("WeatherModule"));
            // TrackModule has no key in this file, and the test expects a module without a key to
            // count as active.
            Assert.True(ConfigurationManager.GetModuleActivation("TrackModule"));
            Assert.Equal(new Vector2(1000128, 6543256), ConfigurationManager.TabCoord.ToVector2());
            Assert.Equal(new Vector2(680000, 6863000), ConfigurationManager.GetTerrainOffset());
            Assert.Equal(new Vector3(45, 10, 0), ConfigurationManager.GetInitialRotation());
            Assert.Equal(new Vector2(1920, 1080), ConfigurationManager.GetScreenResolution());
            Assert.Equal("office@example.org", ConfigurationManager.GetOfficeMail());

            // Terrain coordinates through the world's coordinate system: the kiosk's pyramid puts (1000000, 6543000) at (0, 0)
            var lLimit = ConfigurationManager.GetCamLimit()[0];
            Assert.Equal(Vector3.zero, lLimit[0]);
            // The offsets from the origin point, 128 east and 256 north, are expected to become 1
            // on x and 2 on z, with y left at 0.
            Assert.Equal(new Vector3(1, 0, 2), lLimit[1]);
        });
    }

    [Fact]
    public void Getters_FallBackToDefaults_AndSeasonFollowsTheDates()
    {
        // Only the two season dates are set, so every other getter checked here must return its
        // built-in default.
        WithConfig(@"{ ""ete_startdate"": ""01/01"", ""hiver_startdate"": ""31/12"" }", () =>
        {
            Assert.Equal(new[] { "fr" }, ConfigurationManager.GetLanguages());
            Assert.Equal("Jalrobex", ConfigurationManager.GetTemplate());
            Assert.Equal("base", ConfigurationManager.GetTheme());
            Assert.Equal(15f, ConfigurationManager.Timeout);
            Assert.Equal(new Vector3(30, 0, 0), ConfigurationManager.GetInitialRotation());
            Assert.Equal(Vector2.zero, ConfigurationManager.GetScreenResolution());
            Assert.Null(ConfigurationManager.GetSnowDarkness());
            Assert.Empty(ConfigurationManager.GetDataUrl("fr").Concat(ConfigurationManager.GetOpenCloseUrl()));
            // With summer starting on 01/01 and winter on 31/12 the season is summer; the next
            // config swaps the two dates and expects winter.
            Assert.Equal(SeasonEnum.SUMMER, ConfigurationManager.GetSaison());
        });
        WithConfig(@"{ ""ete_startdate"": ""31/12"", ""hiver_startdate"": ""01/01"", ""snowDarkness"": ""0.25"" }", () =>
        {
            Assert.Equal(SeasonEnum.WINTER, ConfigurationManager.GetSaison());
            Assert.Equal(0.25f, ConfigurationManager.GetSnowDarkness());
        });

        // terrainData.txt, read at the first use: the paths the test run wrote, made absolute
        Assert.Equal(Path.Combine(TestProgram.StreamingAssets, "terrain-test", "minmax.bin"), ConfigurationManager.minmaxfilepath);
        // Read after the configuration was switched back, so these values come from the run's own
        // terrainData.txt and not from the test files.
        Assert.Equal(120f, ConfigurationManager.maxTileNbrToLoadPerFrame);
    }
}
