/*
 * Builds and indexes, per language, a tree of DataNode objects from the JSON files that the
 * downloader stored under streaming assets, loading "fr" first. Each file's "menu", "legend" and
 * "dynamic_screen" sections are walked recursively by LoadData. A node's URL is its parent's URL
 * plus "/" and its id. An entry whose id is already known is merged into the existing node instead
 * of being recreated, while an entry with "copy_id" becomes a deep copy whose ids carry a "_"
 * suffix. Lookups search by id and then by URL within one language, and Reset empties both
 * indexes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>
/// This singleton reads all the data fill as JSON files.
/// Those structures files are what structure is the application.
/// </summary>
public class DataManager
{
    /// <summary>
    /// JSON keys read from the data files. Children are listed under "menu" and "fiches", with
    /// "fiche" accepted when "fiches" is absent.
    /// </summary>
    private const string cIdMenuTag = "id";
    private const string cNameMenuTag = "nom";
    private const string cEltsMenuTag = "fiches";
    private const string cMenuTag = "menu";
    private const string cMediaTag = "media";

    private const string cIdCardTag = "id";

    public const string cStyleTag = "type";

    public const string cGeometryTag = "geometry";

    #region singleton
    private static DataManager mInstance = null;

    public static DataManager GetInstance()
    {
        if (mInstance == null)
        {
            mInstance = new DataManager();
        }
        return mInstance;
    }
    #endregion

    /// <summary>
    /// Both indexes map a language code to a dictionary: the first keyed by node id, the second by
    /// URL such as "/legend/a/b".
    /// </summary>
    private Dictionary<string, Dictionary<string, DataNode>> mAllNodesById = new Dictionary<string, Dictionary<string, DataNode>>();
    private Dictionary<string, Dictionary<string, DataNode>> mAllNodesByUrl = new Dictionary<string, Dictionary<string, DataNode>>();

    private DataManager()
    {

    }

    public IEnumerator Setup()
    {
        mAllNodesById = new Dictionary<string, Dictionary<string, DataNode>>();
        var lLanguages = ConfigurationManager.GetLanguages();
        yield return CoroutineObject.GetInstance().StartCoroutine(LoadLanguage("fr"));
        lLanguages.Remove("fr");
        for (int i = 0; i < lLanguages.Count; i++)
        {
            yield return CoroutineObject.GetInstance().StartCoroutine(LoadLanguage(lLanguages[i]));
        }
    }

    private IEnumerator LoadLanguage(string language = "fr")
    {
        LoadingManager.SetInfo("Chargements des langues (" + language + ")");
        string lJSONsDirPath = Path.Combine(Application.streamingAssetsPath, "json-" + language);
        // Every .json file in the language folder is loaded, in the order Directory.GetFiles
        // returns them.
        foreach (var jsonPath in Directory.GetFiles(lJSONsDirPath, "*.json"))
        {
            Debug.Log("Load : " + jsonPath);
            yield return CoroutineObject.GetInstance().StartCoroutine(LoadFile(jsonPath, language));
        }
    }

    private IEnumerator LoadFile(string pPath, string pLanguage)
    {
        LoadingManager.SetInfo("Chargement des infos (" + pLanguage + ")");
        string lAllJson = File.ReadAllText(pPath);
        var lParseWatch = new Stopwatch();
        lParseWatch.Start();
        JSONNode AppNode = JSON.Parse(lAllJson);
        lParseWatch.Stop();

        // Each section gets its own URL prefix, so a menu entry "x" gets URL "/x" while a legend
        // entry "a" gets "/legend/a".
        yield return CoroutineObject.GetInstance().StartCoroutine(LoadAllInfos(AppNode[cMenuTag], pLanguage, ""));
        yield return CoroutineObject.GetInstance().StartCoroutine(LoadAllInfos(AppNode["legend"], pLanguage, "/legend"));
        yield return CoroutineObject.GetInstance().StartCoroutine(LoadAllInfos(AppNode["dynamic_screen"], pLanguage, "/dynamicScreen"));
    }

    private IEnumerator LoadAllInfos(JSONNode pRoot, string pLanguage, string baseUrl = "")
    {
        // The per-language dictionaries are created here so that LoadData can index them directly.
        if (!mAllNodesById.ContainsKey(pLanguage))
        {
            mAllNodesById.Add(pLanguage, new Dictionary<string, DataNode>());
        }
        if (!mAllNodesByUrl.ContainsKey(pLanguage))
        {
            mAllNodesByUrl.Add(pLanguage, new Dictionary<string, DataNode>());
        }
        for (int i = 0; i < pRoot.Count; i++)
        {
            LoadData(pRoot[i], baseUrl, pLanguage);
            LoadingManager.SetInfo("Chargement des données (" + i + "/" + pRoot.Count + ")");
            // One frame is yielded per top-level entry so the loading text can refresh; all nested
            // children of that entry load within the same frame.
            yield return null;
        }
    }


    private DataNode LoadData(JSONNode pData, string pUrl, string pLanguage)
    {
        string lId = pData[cIdMenuTag];
        string lNewURL = pUrl + "/" + lId;
        // The node to copy is looked up in the same language, so it must have been loaded earlier
        // in the traversal. The rest of this entry is ignored and the copy is returned in its
        // place.
        if (pData["copy_id"] != null)
        {
            DataNode lNodeToDuplicate = this.GetNode(pData["copy_id"], pLanguage);
            return this.DuplicateData(lNodeToDuplicate, pUrl, pLanguage);
        }

        // For a new id, the node and its map object are created, then the children are loaded
        // recursively. Because the node is registered only after that, its children enter the
        // indexes before it.
        if (!mAllNodesById[pLanguage].ContainsKey(lId))
        {
            DataNode lData = new DataNode(lId, lNewURL, pData, pData["name"]);
            // The map object is built from the world node and style exposed by the node's
            // Behaviour.
            lData.MapObject = MapObject.CreateMapObject(lData.Behaviour.WorldNode, lData, lData.Behaviour.WorldStyle);
            // S'il y a des branches dans l'arborescence
            JSONNode MenuNode = pData[cMenuTag];
            if (MenuNode != null)
            {
                for (int i = 0; i < MenuNode.Count; i++)
                {
                    lData.AddChild(this.LoadData(MenuNode[i], lNewURL, pLanguage));
                }
            }
            // S'il y a des fiches sur ce point
            JSONNode EltsMenuNode = pData[cEltsMenuTag];
            if (EltsMenuNode == null)
            {
                EltsMenuNode = pData["fiche"];
            }
            if (EltsMenuNode != null)
            {
                for (int i = 0; i < EltsMenuNode.Count; i++)
                {
                    lData.AddChild(this.LoadData(EltsMenuNode[i], lNewURL, pLanguage));
                }
            }

            mAllNodesByUrl[pLanguage].Add(lData.Url, lData);
            mAllNodesById[pLanguage].Add(lData.Id, lData);
            return lData;
        }
        else
        {
            // A repeated id reuses the first node; its JSON, name and URL stay those of the first
            // occurrence. Only children missing from its list are appended, and their URLs are
            // built from the path of this occurrence.
            DataNode lData = mAllNodesById[pLanguage][lId];

            JSONNode MenuNode = pData[cMenuTag];
            if (MenuNode != null)
            {
                for (int i = 0; i < MenuNode.Count; i++)
                {
                    DataNode NewData = this.LoadData(MenuNode[i], lNewURL, pLanguage);
                    if (!lData.Children.Contains(NewData))
                    {
                        lData.AddChild(NewData);
                    }
                }
            }
            JSONNode EltsMenuNode = pData[cEltsMenuTag];
            if (EltsMenuNode == null)
            {
                EltsMenuNode = pData["fiche"];
            }
            if (EltsMenuNode != null)
            {
                for (int i = 0; i < EltsMenuNode.Count; i++)
                {
                    DataNode NewData = this.LoadData(EltsMenuNode[i], lNewURL, pLanguage);
                    if (!lData.Children.Contains(NewData))
                    {
                        lData.AddChild(NewData);
                    }
                }
            }
            return lData;
        }
    }

    private DataNode DuplicateData(DataNode pNodeToCopy, string pUrl, string pLanguage)
    {
        // For example, copying node "a" with child "b" under URL "/m" gives "a_" at "/m/a_" and
        // "b_" at "/m/a_/b_". If the suffixed id already exists, that earlier copy is returned
        // unchanged.
        string lId = pNodeToCopy.Id + "_";
        pUrl += "/" + lId;
        if (mAllNodesById[pLanguage].ContainsKey(lId))
        {
            return mAllNodesById[pLanguage][lId];
        }

        // The copy shares the source node's JSON node and name; only its id and URL differ.
        DataNode lData = new DataNode(lId, pUrl, pNodeToCopy.JSONNode, pNodeToCopy.Name);
        lData.MapObject = MapObject.CreateMapObject(lData.Behaviour.WorldNode, lData, lData.Behaviour.WorldStyle);

        for (int i = 0; i < pNodeToCopy.Children.Count; i++)
        {
            lData.AddChild(this.DuplicateData(pNodeToCopy.Children[i], pUrl, pLanguage));
        }

        mAllNodesByUrl[pLanguage].Add(lData.Url, lData);
        mAllNodesById[pLanguage].Add(lData.Id, lData);

        return lData;
    }

    /// <summary>
    /// Returns all loaded nodes with languages precedence
    /// </summary>
    /// <returns>all Nodes</returns>
    public List<DataNode> GetAllNode()
    {
        // Nodes are appended in the configured language order, so a node present in two languages
        // appears once for each.
        var lResult = new List<DataNode>();
        var lLanguages = ConfigurationManager.GetLanguages();
        for (int i = 0; i < lLanguages.Count; i++)
        {
            if (mAllNodesById.ContainsKey(lLanguages[i]))
            {
                lResult.AddRange(mAllNodesById[lLanguages[i]].Values);
            }
        }

        return lResult;
    }

    /// <summary>
    /// Returns a Node via id or URL
    /// </summary>
    /// <param name="pInfo">id or URL of the Node</param>
    /// <returns></returns>
    public DataNode GetNode(string pInfo)
    {
        return GetNode(pInfo, LanguageManager.CurrentLanguage);
    }

    /// <summary>
    /// Returns a Node via id or URL
    /// </summary>
    /// <param name="pInfo">id or URL of the Node</param>
    /// <returns></returns>
    public DataNode GetNode(string pInfo, string pLanguage)
    {
        // Returns null when the language has not been loaded.
        if (this.mAllNodesById == null || !mAllNodesById.ContainsKey(pLanguage) || this.mAllNodesById[pLanguage] == null)
        {
            return null;
        }

        // A single trailing slash is removed, so "/legend/a/" finds "/legend/a".
        if (pInfo.EndsWith("/"))
        {
            pInfo = pInfo.Substring(0, pInfo.Length - 1);
        }

        // The id index is checked before the URL index, so a key present in both resolves through
        // its id.
        if (this.mAllNodesById[pLanguage].ContainsKey(pInfo))
        {
            return this.mAllNodesById[pLanguage][pInfo];
        }
        else if (this.mAllNodesByUrl[pLanguage].ContainsKey(pInfo))
        {
            return this.mAllNodesByUrl[pLanguage][pInfo];
        }

        return null;
    }

    public List<DataNode> GetNodeAndChildren(string pURL)
    {
        List<DataNode> lNodes = new List<DataNode>();

        DataNode lRoot = this.GetNode(pURL);
        if (lRoot != null)
        {
            // A breadth-first walk: the root first, then its children, then grandchildren. A node
            // reachable along two paths is listed once per path.
            Queue<DataNode> queue = new Queue<DataNode>();
            queue.Enqueue(lRoot);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                lNodes.Add(current);
                foreach (DataNode child in current.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        return lNodes;
    }

    public Dictionary<string, DataNode> GetAllNodeByMapObjectType<T>() where T : MapObject
    {
        var lResult = new Dictionary<string, DataNode>();
        // Only the current language is scanned; the result maps node id to node for nodes whose
        // map object is of type T.
        if (this.mAllNodesById != null && this.mAllNodesById.ContainsKey(LanguageManager.CurrentLanguage))
        {
            foreach (var pair in this.mAllNodesById[LanguageManager.CurrentLanguage])
            {
                if (pair.Value.MapObject is T)
                {
                    lResult.Add(pair.Key, pair.Value);
                }
            }
        }

        return lResult;
    }

    public void Reset()
    {
        // Both indexes are emptied; LoadAllInfos recreates the per-language dictionaries on the
        // next load.
        mAllNodesById.Clear();
        mAllNodesByUrl.Clear();
    }
}
