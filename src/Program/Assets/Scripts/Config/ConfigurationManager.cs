/*
 * Loads the application settings from two files under the streaming assets folder: a key=value
 * text file that fills the static path properties and the per-frame tile count, and a JSON file
 * parsed with SimpleJSON that every static getter reads. A lazily created singleton reads both
 * files in its constructor, so the first getter that goes through GetInstance triggers all
 * loading. Until then the static path properties keep their default values. ChangeConfiguration
 * points the instance at another JSON file, drops the cached camera limits and rereads only the
 * JSON. Most getters go through GetValue, which returns null for an absent key, and many
 * substitute a default in that case. Camera limit polygons are converted from GPS pairs to world
 * positions through the application's coordinate system.
 */
using SimpleJSON;
using System.IO;
using UnityEngine;
using System;
using System.Globalization;

using System.Collections.Generic;
using System.Linq;


public class ConfigurationManager
{
    // ---------------- attributes ----------------
    private static ConfigurationManager mInstance = null;

    /// <summary>
    /// JSON file that ReadConfig loads; set by the constructor and by ChangeConfiguration.
    /// </summary>
    private string JsonPath;
    /// <summary>
    /// Parsed root object of the JSON configuration; every getter looks its keys up here.
    /// </summary>
    private JSONObject config;

    // ---------------- methods ----------------
    private static ConfigurationManager GetInstance()
    {
        if (mInstance == null)
        {
            mInstance = new ConfigurationManager();
        }
        return mInstance;
    }
    #region Get instance variables methods

    /// <summary>
    /// These properties are written only by ReadTerrainData, so they stay null or zero until some
    /// call has created the instance.
    /// </summary>
    public static string mntDataPath { get; private set; }    
    public static string rgbDataPath { get; private set; }
    public static string mntNodataFilePath { get; private set; }
    public static string rgbNodataFilePath { get; private set; }
    public static string minmaxfilepath { get; private set; }
    public static string boundariesFilePath { get; private set; }
    /// <summary>
    /// Filled from the integer "detail" key; it stays 0 if the key is absent and becomes 120 if the
    /// value does not parse.
    /// </summary>
    public static float maxTileNbrToLoadPerFrame { get; private set; }
    public static string forestFilePath { get; private set; }
    public static string forestConfigPath { get; private set; }

    #endregion

    private ConfigurationManager()
    {
        // The terrain text file is read before the JSON. File.ReadAllText in ReadConfig throws if
        // the JSON file is missing, and that exception leaves GetInstance.
        JsonPath = Path.Combine(Application.streamingAssetsPath, "config/config.json");
       
        ReadTerrainData();
        ReadConfig();
    }

    /// <summary>
    /// Try to change actual configuration for 'config' object
    /// </summary>
    public static void ChangeConfiguration(string configPath)
    {
        GetInstance().JsonPath = configPath;

        // A null or empty path falls back to the default config.json under streaming assets.
        if(string.IsNullOrEmpty(configPath))
        {
            GetInstance().JsonPath = Path.Combine(Application.streamingAssetsPath, "config/config.json");
        }

        // Clearing the cache makes the next GetCamLimit rebuild the limits from the newly loaded
        // JSON. ReadTerrainData is not run again, so the path properties keep their values.
        camLimits.Clear();
        GetInstance().ReadConfig();
    }

    private void ReadTerrainData()
    {
        // The forest paths are reset so that absent keys read as empty strings. The other paths
        // keep their previous value, which is null on the first read.
        forestFilePath = "";
        forestConfigPath = "";

        string lFilePath = Path.Combine(Application.streamingAssetsPath, "config/terrainData.txt");
        
        try
        {
            // A missing file is logged and Debug.Break pauses the editor, but execution continues.
            // The StreamReader then throws, and the catch below logs the failure.
            if (!File.Exists(lFilePath))
            {
                Debug.LogError("No terrainData.txt defined ! ");
                Debug.Break();
            }

            using (StreamReader rdr = new StreamReader(lFilePath))
            {
                // Splitting on '\n' leaves a trailing '\r' on Windows line endings; the Trim below
                // removes it.
                string[] lFileContent = rdr.ReadToEnd().Split('\n');

                for (int i = 0; i < lFileContent.Length; i++)
                {
                    // A line with more than one '=' (for example "a=b=c" gives three parts) fails
                    // the two-part check and is logged as a syntax error. Unknown keys with two
                    // parts are ignored silently.
                    string[] lKeyValue = lFileContent[i].Trim().Split(new char[] { '=' });

                    if (lKeyValue.Length == 2)
                    {
                        switch (lKeyValue[0].Trim())
                        {
                            case "mnt_data_path":
                                // Path.GetFullPath resolves a relative value against the process's
                                // current directory.
                                mntDataPath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "rgb_data_path":
                                rgbDataPath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "mnt_nodata_file_path":
                                mntNodataFilePath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "rgb_nodata_file_path":
                                rgbNodataFilePath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "minmax_file_path":
                                minmaxfilepath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "boundaries_file_path":
                                // An empty value skips this line through continue, which leaves
                                // boundariesFilePath as it was instead of passing an empty string
                                // to GetFullPath.
                                if (string.IsNullOrEmpty(lKeyValue[1].Trim()))
                                    continue;
                                boundariesFilePath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "forestFilePath":
                                forestFilePath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "forestConfigPath":
                                forestConfigPath = Path.GetFullPath(lKeyValue[1].Trim());
                                break;
                            case "detail":
                                // For example, "detail=80" gives 80, while "detail=abc" logs an
                                // error and gives 120.
                                if (int.TryParse(lKeyValue[1].Trim(), out int detailValue))
                                {
                                    maxTileNbrToLoadPerFrame = detailValue;
                                }
                                else
                                {
                                    Debug.LogError(lFilePath + ": 'detail' field could not be parsed");
                                    maxTileNbrToLoadPerFrame = 120;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Blank lines are skipped without a log; any other line without exactly
                        // one '=' is reported.
                        if (!string.IsNullOrEmpty(lFileContent[i].Trim()))
                        {
                            Debug.LogError("Syntax error in " + lFilePath + ": " + lFileContent[i]);
                        }
                    }                   
                }
            }
        }
        catch(Exception ex)
        {
            Debug.LogError(lFilePath + " could not be read:");
            Debug.LogError(ex.Message);
        }
    }


    private void ReadConfig()
    {
        string lAllJson = File.ReadAllText(JsonPath);
        config = JSON.Parse(lAllJson).AsObject;
    }

    public static List<string> GetDataUrl(string language)
    {
        List<string> urls = new List<string>();

        // The key is built from the language code, so "fr" reads "data_urls_fr". Each element's
        // Value string is added in array order.
        var lUrlNode = GetInstance().config["data_urls_" + language];
        for (int i = 0; i < lUrlNode.Count; i++)
        {
            urls.Add(lUrlNode[i].Value);
        }

        return urls;
    }


    public static List<string> GetOpenCloseUrl()
    {
        List<string> urls = new List<string>();

        var lUrlNode = GetInstance().config["openclose_urls"];
        for (int i = 0; i < lUrlNode.Count; i++)
        {
            urls.Add(lUrlNode[i].Value);
        }

        return urls;
    }

    public static List<string> GetLanguages()
    {
        List<string> lLanguages = new List<string>();

        // An absent "languages" key yields the single language "fr". Callers rely on "fr" being
        // present and load it first.
        var languageNode = GetValue("languages");
        if(languageNode != null)
        {
            for (int i = 0; i < languageNode.Count; i++)
            {
                lLanguages.Add(languageNode[i]);
            }
        }
        else
        {
            lLanguages.Add("fr");
        }

        return lLanguages;
    }

    public static Vector2 GetScreenResolution()
    {
        return Utils.Str2Vec2(GetValue("resolution"));
    }

    public static bool GetAudioConfig()
    {
        return GetValue("audio").AsBool;
    }

    public static float GetPOVDist()
    {
        // The configured distance is scaled into world units; for example, 100 with a coordinate
        // scale of 0.5 gives 50.
        return (GetValue("povDistance").AsFloat * BaseApplication.GetInstance().CoordSystem.Scale);
    }

    public static Vector3 GetInitialRotation()
    {
        Vector3 res = Vector3.zero;
        // An absent key, or a value that converts to the zero vector, falls back to (30, 0, 0), so
        // an all-zero rotation cannot be configured.
        if (ContainsKey("camRotation"))
        {
            res = Utils.Str2Vec3(GetValue("camRotation"));
        }

        if (res == Vector3.zero)
        {
            res = new Vector3(30, 0, 0);
        }

        return res;
    }

    public static float GetFarPlane()
    {
        // Commas are turned into dots before the invariant-culture parse, so "1000,5" gives
        // 1000.5. The key must exist, because GetValue returns null when it is absent.
        return float.Parse(GetValue("farPlane").Value.Replace(",", "."), CultureInfo.InvariantCulture);
    }

    public static float GetNearPlane()
    {
        return float.Parse(GetValue("nearPlane").Value.Replace(",", "."), CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// A null result tells the caller to keep the shader's default. An absent key gives null
    /// silently, while a null or unparsable value is logged first; for example, "0,8" parses as
    /// 0.8.
    /// </summary>
    public static float? GetSnowGradientLength()
    {
        JSONNode lValue = GetValue("snowGradientLength");
        if (lValue == null)
            return null;

        if (lValue.Value == null)
        {
            Debug.LogError("snowGradientLength node in config.json has a null Value => using shader default value...");
            return null;
        }

        if (float.TryParse(lValue.Value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float lValueF))
            return lValueF;
        else
        {
            Debug.LogError("fields snowGradientLength in config.json was not successfully parsed => using shader default value...");
            return null;
        }

    }

    /// <summary>
    /// Same pattern as GetSnowGradientLength, for the snow height threshold.
    /// </summary>
    public static float? GetSnowHeightThreshold()
    {
        JSONNode lValue = GetValue("snowHeightThreshold");
        if (lValue == null)
            return null;

        if(lValue.Value == null)
        {
            Debug.LogError("snowHeightThreshold node in config.json has a null Value => using shader default value...");
            return null;
        }

        if (float.TryParse(lValue.Value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float lValueF))
            return lValueF;
        else
        {
            Debug.LogError("fields snowHeightThreshold in config.json was not successfully parsed => using shader default value...");
            return null;
        }
    }

    /// <summary>
    /// Same pattern as GetSnowGradientLength, for snow darkness.
    /// </summary>
    public static float? GetSnowDarkness()
    {
        JSONNode lValue = GetValue("snowDarkness");
        if (lValue == null)
            return null;

        if (lValue.Value == null)
        {
            Debug.LogError("snowDarkness node in config.json has a null Value => using shader default value...");
            return null;
        }

        if (float.TryParse(lValue.Value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out float lValueF))
            return lValueF;
        else
        {
            Debug.LogError("fields snowDarkness in config.json was not successfully parsed => using shader default value...");
            return null;
        }
    }

    public static float GetMinAltAboveTerrain()
    {
        return GetValue("minAltitudeAboveTerrain").AsFloat;
    }

    public static float GetMaxAltAboveTerrain()
    {
        return GetValue("maxAltitudeAboveTerrain").AsFloat;
    }

    public static Vector2 GetTerrainOffset()
    {
        // The first two array entries become x and y; any further entries are ignored.
        JSONNode offsetNode = GetValue("offset");
        return new Vector2(offsetNode[0].AsFloat, offsetNode[1].AsFloat);
    }

    // Terrain_limits values Ex: "terrain_limits": [0.0, 0.0, 3293.5, 4293.5],
    internal static Vector4 GetTerrainLimits()
    {
        JSONNode terrainLimitsNode = GetValue("terrain_limits");
        // An absent key or fewer than four entries gives the default box from (-500, -500) to
        // (500, 500). Entries after the fourth are ignored.
        if (terrainLimitsNode != null && terrainLimitsNode.Count >= 4)
        {
            return new Vector4(terrainLimitsNode[0].AsFloat, terrainLimitsNode[1].AsFloat, terrainLimitsNode[2].AsFloat, terrainLimitsNode[3].AsFloat);
        }
        else
        {
            return new Vector4(-500, -500, 500, 500);
        }
    }

    public static List<List<Vector3>> GetCamLimit()
    {
        // The limits are computed lazily and cached, and ChangeConfiguration empties the cache. If
        // the conversion yields an empty list, the count stays 0 and the conversion runs again on
        // every call.
        if (camLimits.Count == 0)
        {
            try
            {
                camLimits = ConvertAllPoint(GetValue("cam_limit"));
            }
            catch
            {
                List<Vector3> lCamLimit = new List<Vector3>();
                lCamLimit.Add(new Vector3(-5000, 0, -5000));
                lCamLimit.Add(new Vector3(5000, 0, -5000));
                lCamLimit.Add(new Vector3(5000, 0, 5000));
                lCamLimit.Add(new Vector3(-5000, 0, 5000));
                lCamLimit.Add(new Vector3(-5000, 0, -5000));
                camLimits = (new List<List<Vector3>>() { lCamLimit });
                Debug.LogError("Default cam limits used");
            }
        }
        return camLimits;
    }

    /// <summary>
    /// Static and shared by all callers; GetCamLimit fills it and ChangeConfiguration clears it.
    /// </summary>
    private static List<List<Vector3>> camLimits = new List<List<Vector3>>();

    public static string GetOfficeMail()
    {
        return GetValue("office_mail");
    }

    public static string GetWeatherUrl()
    {
        return GetValue("weather_url");
    }

    public static string GetSmtpServer()
    {
        return GetValue("smtp_server");
    }

    public static int GetSmtpPort()
    {
        return GetValue("smtp_port").AsInt;
    }

    public static string[] GetDptLandmarks()
    {
        JSONNode config = GetValue("dpt_landmarks");
        // An absent "dpt_landmarks" key makes GetValue return null, so the key must be present
        // before Count is read.
        string[] landmarks = new string[config.Count];
        for (int i = 0; i < config.Count; i++)
        {
            landmarks[i] = config[i].Value;
        }
        return landmarks;
    }
    
    public static GPSCoords TabCoord
    {
        get
        {
            var config = GetValue("coord");
            // An absent "coord" key gives (0, 0); otherwise the first two array entries are read
            // with AsInt.
            if (config == null)
            {
                return new GPSCoords(0, 0);
            }

            var coordArray = config.AsArray;
            return new GPSCoords(coordArray[0].AsInt, coordArray[1].AsInt);
        }
    }

    public static float Timeout
    {
        get
        {
            var lConfigNode = GetValue("timeout");
            if (lConfigNode == null)
            {
                // An absent "timeout" key gives 15.
                return 15;
            }
            else
            {
                return lConfigNode.AsFloat;
            }
        }
    }

    public static string GetTerrainFormat()
    {
        return GetValue("terrain_format");
    }

    public static bool IsDemoMachine()
    {
        // Returns true only if the registry value exists and its text is exactly "1". Any failure
        // while opening the key or reading the value is swallowed and leaves false, and the
        // finally block closes the root key in every case.
        bool lIsDemo = false;
        Microsoft.Win32.RegistryKey lRK = Microsoft.Win32.Registry.CurrentUser;
        try
        {
            Microsoft.Win32.RegistryKey lRKView = lRK.OpenSubKey(@"Software\Evlarel\Pritetro", false);
            lIsDemo = lRKView.GetValue("IsDemo").ToString() == "1";
            lRKView.Close();
        }
        catch (Exception)
        { }
        finally
        {
            lRK.Close();
        }
        return lIsDemo;
    }

    private static JSONNode GetValue(string key)
    {
        // Absent keys map to null, so callers that use the result directly require the key to
        // exist.
        return ContainsKey(key) ? GetInstance().config[key] : null;
    }

    public static string GetTemplate()
    {
        var lTemplate = GetValue("template");
        // An absent "template" key falls back to a fixed built-in template name.
        return lTemplate != null ? lTemplate.Value : "Jalrobex";
    }

    public static string GetTheme()
    {
        var configNode = GetValue("theme");
        return configNode != null ? configNode.Value : "base";
    }

    public static bool ContainsKey(string key)
    {
        // Calling this creates the singleton, and with it loads both configuration files, if that
        // has not happened yet.
        return GetInstance().config[key] != null;
    }

    public static bool GetModuleActivation(string key)
    {
        // A module counts as active unless its key is present and false; for example, an absent
        // key gives true and false gives false.
        return !ContainsKey(key) || GetInstance().config[key].AsBool;
    }

    public static SeasonEnum GetSaison()
    {
        var now = System.DateTime.Now;
        // Both start dates are "day/month" strings placed in the current year. Only a moment from
        // the summer start up to, but not including, the winter start counts as summer. If the
        // summer start falls after the winter start, WINTER is always returned.
        var lWinter = GetValue("hiver_startdate").Value.Split('/');
        var lHiver = new System.DateTime(now.Year, int.Parse(lWinter[1]), int.Parse(lWinter[0]));

        var lSummer = GetValue("ete_startdate").Value.Split('/');
        var lEte = new System.DateTime(now.Year, int.Parse(lSummer[1]), int.Parse(lSummer[0]));

        return lEte <= now && now < lHiver ? SeasonEnum.SUMMER : SeasonEnum.WINTER;
    }

    /// <summary>
    /// Each element of the node is one polygon, converted separately, so the result has one point
    /// list per polygon.
    /// </summary>
    protected static List<List<Vector3>> ConvertAllPoint(JSONNode lCoordNode)
    {
        List<List<Vector3>> lResult = new List<List<Vector3>>();
        for (int i = 0; i < lCoordNode.Count; i++)
        {
            lResult.Add(ConvertPoint(lCoordNode[i]));
        }
        return lResult;
    }


    /// <summary>
    /// Each entry is a two-element array read as the two GPS coordinate floats. The whole array is
    /// converted at once by the application's coordinate system, so BaseApplication must already
    /// exist.
    /// </summary>
    protected static List<Vector3> ConvertPoint(JSONNode lCoordNode)
    {
        var lCoordSystem = BaseApplication.GetInstance().CoordSystem;
        GPSCoords[] lCoords = new GPSCoords[lCoordNode.Count];
        for (int i = 0; i < lCoordNode.Count; i++)
        {
            lCoords[i] = new GPSCoords(lCoordNode[i][0].AsFloat, lCoordNode[i][1].AsFloat);
        }
        return lCoordSystem.GPSToWorld(lCoords).ToList();
    }

}
