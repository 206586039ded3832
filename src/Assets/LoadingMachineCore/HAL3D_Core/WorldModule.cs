/*
 * Streams and draws a quadtree terrain and answers position and height queries against it. Update
 * runs a frame-by-frame state machine. First it sets up, once, the quadtree, the materials, a
 * WorldCacheManager and the GPU buffers. Then it repeats a loop: pick quadtree nodes by viewer
 * distance, have the cache request and texture their data, upload pending zone buffers and place
 * pooled patch tiles. Nothing starts until Setup moves the state from NotInitialized to
 * Initializing. The query methods read tile box colliders, node names and heightmap bytes, and
 * convert between GPS-style and world coordinates through Offset and Scale.
 */
using System;
using Unity;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using System.Linq;

namespace Terrain_AutoDDS {
    /// <summary>
    /// The query methods read the cache's dictionaries and the placed tiles directly, so they only
    /// give results after cache initialisation and at least one UpdateMeshData pass.
    /// </summary>
    public class WorldModule : MonoBehaviour, IWorldManager, ICoordinatesSystem
    {
        /// <summary>
        /// Holds the current step of the Update state machine. Each branch of Update replaces it
        /// with the state returned by the step it ran, so that return value decides what runs next
        /// frame.
        /// </summary>
        private WorldModuleState state;
        /// <summary>
        /// Built in BaseInit over a 5000 by 5000 box centred on the origin with 12 levels. Nodes
        /// are addressed by string identifiers, the root being "0", and tiles are named after them.
        /// </summary>
        public QuadTree Qt { get; set; }
        /// <summary>
        /// Overwritten in BaseInit by a prefab loaded from Resources, so any inspector value is
        /// replaced; every tile in the pool is an instance of it.
        /// </summary>
        public GameObject patch;
        public Transform viewer;
        public int pool;
        /// <summary>
        /// Distance threshold per quadtree level, indexed by level. BaseInit fills entries 0 to 11,
        /// and BuildRenderSetOfNode_rec_opt compares squared node distances against the squares of
        /// these values.
        /// </summary>
        public float[] ranges;
        private Texture2D noDataTex;
        private Texture2D treeTexSummer;
        private Texture2D treeTexWinter;
        private Texture2D treeTexSummerNormal;
        /// <summary>
        /// Pool of patch instances where entry i shows nodes[i] after UpdateMeshData. It only
        /// grows; entries beyond the current node count are deactivated rather than destroyed.
        /// </summary>
        private List<GameObject> tiles;
        /// <summary>
        /// Snapshot of nodeset as a list, rebuilt as a new list on every node computation. This is
        /// what the cache, UpdateMeshData and the listeners receive.
        /// </summary>
        private List<string> nodes;
        /// <summary>
        /// Filled by the recursive selection. lastNodeset holds the previous pass so that a change
        /// in the set can be detected.
        /// </summary>
        private HashSet<string> nodeset;
        private int displayedTilesNb;
        private WorldCacheManager cache;
        /// <summary>
        /// Chooses which material newly instantiated tiles receive; SetWinterMode and SetSummerMode
        /// keep it in step with the existing tiles.
        /// </summary>
        private bool isWinter = false;

        /// <summary>
        /// Replaced in LaunchCacheInit by new materials whose shader depends on the heightmap side
        /// size, so values assigned before that step are lost.
        /// </summary>
        public Material summerMat;
        public Material winterMat;
        /// <summary>
        /// Created in BaseInit, so registering a listener before the first BaseInit has run finds a
        /// null list.
        /// </summary>
        public List<INodeUpdateListener> nodeUpdtListeners;

        /// <summary>
        /// Ratio between consecutive levels in UpdateRanges: each coarser level's range is this
        /// value times the next finer one.
        /// </summary>
        public float steprng = 2f;
        public float fpskept = 1.0f;

        /// <summary>
        /// Zone data buffers bound to both materials as _Segments and _Headers. SetGPUBuffers fills
        /// them and OnApplicationQuit releases them.
        /// </summary>
        private ComputeBuffer segmentsBuffer;
        private ComputeBuffer headersBuffer;

        /// <summary>
        /// Set at the end of BaseInit and polled by WaitForBaseInit before cache initialisation can
        /// start.
        /// </summary>
        private bool isQtReady;
        /// <summary>
        /// Becomes true one frame after the GPU buffers are created and is never reset in this
        /// class.
        /// </summary>
        private bool isReady;
        /// <summary>
        /// Reused for every tile in UpdateMeshData. It is cleared at the start of each tile so that
        /// no value leaks over from the previous tile.
        /// </summary>
        private MaterialPropertyBlock propBlock;
        private MeshRenderer rendererHolder;
        /// <summary>
        /// Holds the entry and exit segments collected by RaycastOnTerrain; it is cleared on each
        /// call and passed to RaymarchTiles.
        /// </summary>
        private List<RaymarchingStruct> raymarchList;

        private HashSet<string> lastNodeset;

        private Style currentStyle;

        /// <summary>
        /// Set by ForceUpdateTile. It makes the next node computation notify listeners even when
        /// the node set is unchanged, and is then reset.
        /// </summary>
        private bool forceUpdate;

        /// <summary>
        /// When true, the ThreadsReady step skips launching loader threads and goes straight to
        /// building textures from whatever data was already retrieved.
        /// </summary>
        public bool doNoMore = false;

        /// <summary>
        /// Pending zone arrays handed in by RefreshZoneBuffer. SetGPUBuffers copies them into the
        /// fixed-size save arrays, uploads those, and nulls these so each hand-over is uploaded
        /// once.
        /// </summary>
        private int[] mHeadersBufferFromZoneModule;
        private float[] mDataBufferFromZoneModule;
        private int[] mSaveHeaders;
        private float[] mSaveData;
        public bool setbuffbool = false;
        /// <summary>
        /// Created as children in BaseInit. RaycastOnTerrain moves the entry and exit dummies to
        /// tile hits and moves raymarchedCollision to the terrain point it finds.
        /// </summary>
        public Transform selectionEntryDummy;
        public Transform selectionExitDummy;
        public Transform raymarchedCollision;

        /// <summary>
        /// GPSToWorld adds Offset to the horizontal coordinates and multiplies the whole result by
        /// Scale. SetLimits derives Offset, and BaseInit sets Scale to 1/128.
        /// </summary>
        public Vector2 Offset { get; set; }
        public float Scale { get; set; }
        public float noAltitudeValue { get; set; }

        /// <summary>
        /// An explicit texture replaces the stored one. Without one, the stored texture is kept, or
        /// loaded from the "WorldModule" style if none is stored yet. The result is set to repeat
        /// and bound as _NoDataTex on both materials. Any exception, for example with no materials
        /// yet, is swallowed, so the call can leave the texture assigned but unbound.
        /// </summary>
        public void SetNoDataTile(Texture2D tex = null)
        {
            try
            {
                if (tex != null)
                {
                    noDataTex = tex;
                }

                if (noDataTex == null)
                {
                    noDataTex = Style.GetStyle("WorldModule").GetTexture2D(WorldModuleStyle.NoDataTile, FilterMode.Trilinear, TextureWrapMode.Clamp);
                }

                if (noDataTex != null)
                {
                    noDataTex.wrapMode = TextureWrapMode.Repeat;
                    summerMat.SetTexture("_NoDataTex", noDataTex);
                    winterMat.SetTexture("_NoDataTex", noDataTex);
                }
            }
            catch { }
        }

        /// <summary>
        /// For each material whose shader has a _Tree property, loads that season's tree texture
        /// from currentStyle, sets it to repeat and binds it. A missing texture is logged and
        /// leaves that material unchanged. currentStyle comes from Setup; without it the exception
        /// is caught and nothing is bound.
        /// </summary>
        public void SetTree()
        {
            try
            {
                if (summerMat && summerMat.HasProperty("_Tree"))
                {
                    treeTexSummer = currentStyle.GetTexture2D(WorldModuleStyle.tree_summer, FilterMode.Trilinear, TextureWrapMode.Clamp);
                    if (treeTexSummer != null)
                    {
                        treeTexSummer.wrapMode = TextureWrapMode.Repeat;
                        summerMat.SetTexture("_Tree", treeTexSummer);
                    }
                    else
                    {
                        Debug.LogError("La texture «tree_summer» est nulle.");
                    }
                }

                if (winterMat && winterMat.HasProperty("_Tree"))
                {
                    treeTexWinter = currentStyle.GetTexture2D(WorldModuleStyle.tree_winter, FilterMode.Trilinear, TextureWrapMode.Clamp);
                    if (treeTexWinter != null)
                    {

                        treeTexWinter.wrapMode = TextureWrapMode.Repeat;
                        winterMat.SetTexture("_Tree", treeTexWinter);
                    }
                    else
                    {
                        Debug.LogError("La texture «treeTexWinter» est nulle.");
                    }
                }
            }
            catch { }

        }

        public bool IsReady()
        {
            return isReady;
        }

        /// <summary>
        /// Only raises a flag; the effect appears at the next node computation in the Update loop.
        /// </summary>
        public void ForceUpdateTile()
        {
            forceUpdate = true;
        }

        /// <summary>
        /// Reads key=value lines from a boundaries file into a TerrainBoundaries. Recognised keys
        /// set their integer field, and a value that fails to parse is logged and set to 0. Unknown
        /// keys are ignored and absent keys keep the struct's defaults. Returns null if the file
        /// cannot be read, which SetLimits treats as having no boundaries file.
        /// </summary>
        public static TerrainBoundaries? ReadTerrainBoundariesData(string fpath)
        {
            TerrainBoundaries mTerrainBoundaries = new TerrainBoundaries();
            try
            {
                using (StreamReader sr = new StreamReader(fpath))
                {
                    // Splitting on '\n' alone leaves a trailing '\r' with CRLF line endings; the
                    // Trim calls below remove it. So "realworld_visible_xmin = 12\r" yields the
                    // key "realworld_visible_xmin" and the value 12.
                    string[] lines = sr.ReadToEnd().Split('\n');
                    // Parse all line of config file
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string[] valuePair = lines[i].Trim().Split('=');

                        // Lines with no '=' or with more than one, such as "a=b=c", fall to the
                        // else branch and are logged as syntax errors unless they are blank.
                        if (valuePair.Length == 2)
                        {
                            int outInt;
                            switch (valuePair[0].Trim())
                            {
                                case "realworld_visible_xmin":
                                    if (Int32.TryParse(valuePair[1].Trim(), out outInt))
                                        mTerrainBoundaries.xmin = outInt;
                                    else
                                    {
                                        Debug.LogError("In " + fpath + ": 'realworld_visible_xmin' field could not be parsed");
                                        mTerrainBoundaries.xmin = 0;
                                    }
                                    break;
                                case "realworld_visible_xmax":
                                    if (Int32.TryParse(valuePair[1].Trim(), out outInt))
                                        mTerrainBoundaries.xmax = outInt;
                                    else
                                    {
                                        Debug.LogError("In " + fpath + ": 'realworld_visible_xmax' field could not be parsed");
                                        mTerrainBoundaries.xmax = 0;
                                    }
                                    break;
                                case "realworld_visible_ymin":
                                    if (Int32.TryParse(valuePair[1].Trim(), out outInt))
                                        mTerrainBoundaries.ymin = outInt;
                                    else
                                    {
                                        Debug.LogError("In " + fpath + ": 'realworld_visible_ymin' field could not be parsed");
                                        mTerrainBoundaries.ymin = 0;
                                    }
                                    break;
                                case "realworld_visible_ymax":
                                    if (Int32.TryParse(valuePair[1].Trim(), out outInt))
                                        mTerrainBoundaries.ymax = outInt;
                                    else
                                    {
                                        Debug.LogError("In " + fpath + ": 'realworld_visible_ymax' field could not be parsed");
                                        mTerrainBoundaries.ymax = 0;
                                    }
                                    break;
                                case "fullpyramid_topleft_realworld_xcoord":
                                    if (Int32.TryParse(valuePair[1].Trim(), out outInt))
                                        mTerrainBoundaries.xTopLeft = outInt;
                                    else
                                    {
                                        Debug.LogError("In StreamingA" + fpath + " 'fullpyramid_topleft_realworld_xcoord' field could not be parsed");
                                        mTerrainBoundaries.xTopLeft = 0;
                                    }
                                    break;
                                case "fullpyramid_topleft_realworld_ycoord":
                                    if (Int32.TryParse(valuePair[1].Trim(), out outInt))
                                        mTerrainBoundaries.yTopLeft = outInt;
                                    else
                                    {
                                        Debug.LogError("In StreamingA" + fpath + " 'fullpyramid_topleft_realworld_ycoord' field could not be parsed");
                                        mTerrainBoundaries.yTopLeft = 0;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(lines[i].Trim()))
                                Debug.LogError("Syntax error in boundariesData file : " + lines[i]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("boundariesData could not be read:" + e.Message);
                return null;
            }

            return mTerrainBoundaries;
        }

        /// <summary>
        /// Rebuilds ranges as a geometric series from the finest level: ranges[12] = 120/13 ≈ 9.23,
        /// and each coarser level is steprng times the next. With steprng 2, ranges[11] ≈ 18.46 and
        /// ranges[0] ≈ 9.23 × 4096 ≈ 37809. It overwrites the values set in BaseInit and needs an
        /// array of at least 13 entries.
        /// </summary>
        private void UpdateRanges()
        {
            int maxLevel = 12;
            ranges[maxLevel] = 120f / (maxLevel + 1);

            for (int i = maxLevel - 1; i >= 0; i--)
            {
                ranges[i] = ranges[i + 1] * steprng;
            }
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivating the GameObject also stops Update, so the state machine pauses at its
        /// current step until Activate is called.
        /// </summary>
        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Stores the style that SetTree reads. Calling it again later sends the object back
        /// through BaseInit and cache initialisation, which recreate the quadtree, lists and
        /// materials.
        /// </summary>
        public void Setup(Style pStyle)
        {
            state = WorldModuleState.Initializing;
            currentStyle = pStyle;
        }

        /// <summary>
        /// Returns the live list, not a copy. Every node computation assigns a new list, so a
        /// caller holding this one keeps the set from the moment it was taken.
        /// </summary>
        public List<string> GetActiveTiles()
        {
            return this.nodes;
        }

        /// <summary>
        /// DontDestroyOnLoad keeps this object, and with it the tiles parented under it, across
        /// scene loads.
        /// </summary>
        public void Awake()
        {
            state = WorldModuleState.NotInitialized;
            DontDestroyOnLoad(this.gameObject);
        }

        /// <summary>
        /// Runs at most one step per frame. The first steps run once: base setup, cache setup, GPU
        /// buffers, then isReady. After that the loop is node selection, request preparation,
        /// thread preparation and launch, and waiting for data. It then builds at most
        /// maxTileNbrToLoadPerFrame textures, and finally updates the texture array, uploads zone
        /// buffers and places tiles. The states returned by the cache methods decide which branch
        /// runs next.
        /// </summary>
        public void Update()
        {
            if (state == WorldModuleState.Initializing)
            {
                state = LaunchBaseInit();
            }
            else if (state == WorldModuleState.BaseInitLaunched || state == WorldModuleState.WaitingForBaseInit)
            {
                state = WaitForBaseInit();
            }
            else if (state == WorldModuleState.BaseInitialized)
            {
                state = LaunchCacheInit();
            }
            else if (state == WorldModuleState.CacheInitLaunched || state == WorldModuleState.WaitingForCacheInit)
            {
                state = WaitForCacheInit();
            }
            else if (state == WorldModuleState.CacheInitialized)
            {
                state = InitGPUBuffers();
            }
            else if (state == WorldModuleState.GPUBuffertsInitialized)
            {
                state = WorldModuleState.JustInitialized;
                isReady = true;
            }
            else if (state == WorldModuleState.JustInitialized || state == WorldModuleState.MeshDataJustUpdated)
            {
                state = LaunchRenderSetOfNodeCalculation();
            }
            else if (state == WorldModuleState.NodeListJustComputed)
            {
                state = cache.PrepareRequests(nodes);
            }
            else if (state == WorldModuleState.ReadyToRequest)
            {
                state = cache.PrepareThreads();
            }
            else if (state == WorldModuleState.ThreadsReady)
            {
                if (doNoMore == false)
                {
                    state = cache.LaunchThreads(1);
                }
                else
                {
                    state = WorldModuleState.RequestedDataRetrieved;
                }
            }
            else if (state == WorldModuleState.ThreadsLaunched || state == WorldModuleState.WaitingForRequestedData)
            {
                state = cache.WaitForRequestedData();
            }
            else if (state == WorldModuleState.RequestedDataRetrieved)
            {
                state = cache.MakeTexturesFromRetrievedData((int)ConfigurationManager.maxTileNbrToLoadPerFrame);
            }
            else if (state == WorldModuleState.TexturesReady)
            {
                // The order matters: the texture array is refreshed and the zone buffers uploaded
                // before tiles receive their texture array indices and zone offsets. The state
                // then returns to node selection, so the cycle repeats.
                cache.UpdateTextureArray();
                SetGPUBuffers();
                state = UpdateMeshData();
                state = WorldModuleState.MeshDataJustUpdated;
            }
        }

        /// <summary>
        /// Everything before the single yield runs inside StartCoroutine itself. So by the time
        /// LaunchBaseInit returns, the quadtree, lists, dummies and isQtReady are already set.
        /// </summary>
        IEnumerator BaseInit()
        {
            propBlock = new MaterialPropertyBlock();
            raymarchList = new List<RaymarchingStruct>();

            // Loads the no-data texture from streaming assets, replacing any earlier one;
            // SetNoDataTile can swap it later.
            noDataTex = TexturesUtils.TextureFromFile(Path.Combine(Application.streamingAssetsPath, "noData.png"), FilterMode.Trilinear, TextureWrapMode.Clamp);

            noDataTex.wrapMode = TextureWrapMode.Repeat;

            selectionEntryDummy = (new GameObject("SelectionEntryDummy")).transform;
            selectionEntryDummy.SetParent(transform);
            selectionExitDummy = (new GameObject("SelectionExitDummy")).transform;
            selectionExitDummy.SetParent(transform);
            raymarchedCollision = (new GameObject("RaymarchedCollision")).transform;
            raymarchedCollision.SetParent(transform);

            // A non-empty forest file path selects the two-plane patch prefab; otherwise the
            // single patch is used.
            if (ConfigurationManager.forestFilePath.Length > 0)
            {
                patch = Resources.Load<GameObject>("patch64_10b_2planes");
            }
            else
            {
                patch = Resources.Load<GameObject>("patch64_10b");
            }

            // Gives 128 GPS units per world unit: a GPS distance of 256 becomes 2 in world space.
            // Elevations divided by 128 elsewhere follow the same scale.
            Scale = 1.0f / 128.0f;

            nodeset = new HashSet<string>();
            nodes = new List<string>();

            tiles = new List<GameObject>(512);

            // The root spans -2500 to 2500 on x and z. SetLimits and GetFinestTileNameAndUVUnder
            // assume these same ±2500 extents.
            Bounds initialBounds = new Bounds(Vector3.zero, new Vector3(5000, 1, 5000));
            int quadTreeMaxLevel = 12;
            Qt = new QuadTree(initialBounds, quadTreeMaxLevel, 1000);

            // One entry per level 0 to 12. Entry 12 stays 0, so a level-11 node is split only when
            // its squared distance is at most 0.
            ranges = new float[quadTreeMaxLevel + 1];
            ranges[0] = 1400f;
            ranges[1] = 1000f;
            ranges[2] = 800f;
            ranges[3] = 500f;
            ranges[4] = 250f;
            ranges[5] = 200f;
            ranges[6] = 150f;
            ranges[7] = 100f;
            ranges[8] = 50f;
            ranges[9] = 25f;
            ranges[10] = 10f;
            ranges[11] = 3f;

            nodeUpdtListeners = new List<INodeUpdateListener>();
            isQtReady = true;
            yield return null;
        }

        WorldModuleState LaunchBaseInit()
        {
            StartCoroutine(BaseInit());
            return WorldModuleState.BaseInitLaunched;
        }

        public WorldModuleState WaitForBaseInit()
        {
            if (!isQtReady)
            {
                return WorldModuleState.WaitingForBaseInit;
            }
            else
            {
                return WorldModuleState.BaseInitialized;
            }
        }

        /// <summary>
        /// Creates the WorldCacheManager from the configured paths and builds both materials. It
        /// binds the cache's texture arrays, the no-data texture and the optional forest data, sets
        /// the world limits, then starts the cache's BuildStaticData coroutine. WaitForCacheInit
        /// then polls cache.isReady.
        /// </summary>
        WorldModuleState LaunchCacheInit()
        {
            cache = new WorldCacheManager(
                ConfigurationManager.minmaxfilepath,
                ConfigurationManager.mntDataPath,
                ConfigurationManager.rgbDataPath,
                ConfigurationManager.mntNodataFilePath,
                ConfigurationManager.rgbNodataFilePath,
                ConfigurationManager.forestFilePath);
            // The shader family must match the heightmap layout: 67-sample tiles use the 67x67
            // shaders, and any other size uses the 65x65 ones. The height decoding in the query
            // methods branches on the same value.
            if (cache.mntSideSize == 67)
            {
                // From 65 to 67
                if (cache.forestText)
                {
                    Shader shader = Shader.Find("Unlit/height_67x67_forest");
                    summerMat = new Material(shader);

                    shader = Shader.Find("Unlit/height_snowy_67x67_forest");
                    winterMat = new Material(shader);
                }
                else
                {
                    summerMat = new Material(Shader.Find("Unlit/height_67x67"));
                    winterMat = new Material(Shader.Find("Unlit/height_snowy_67x67"));
                }

                float? snowGradLength = ConfigurationManager.GetSnowGradientLength();
                float? snowHeightThreshold = ConfigurationManager.GetSnowHeightThreshold();
                float? snowDarkness = ConfigurationManager.GetSnowDarkness();
                
                // Each snow setting is optional; when the configuration gives none, the shader's
                // default value stays in place.
                if (snowGradLength.HasValue)
                    winterMat.SetFloat("_SnowGradientLength", snowGradLength.Value);
                if (snowHeightThreshold.HasValue)
                    winterMat.SetFloat("_SnowHeightThreshold", snowHeightThreshold.Value);
                if (snowDarkness.HasValue)
                    winterMat.SetFloat("_SnowDarkness", snowDarkness.Value);
            }
            else
            {
                summerMat = new Material(Shader.Find("Unlit/height_legacy_65x65"));
                winterMat = new Material(Shader.Find("Unlit/height_snowy_65x65"));
            }

            summerMat.enableInstancing = false;
            winterMat.enableInstancing = false;

            // Both materials share the same texture arrays, so switching seasons only swaps
            // materials on tiles and needs no rebinding.
            summerMat.SetTexture("_MainTex", cache.rgbTextureArray);
            summerMat.SetTexture("_HTextures", cache.heightmapTextureArray);
            summerMat.SetTexture("_NoDataTex", noDataTex);

            winterMat.SetTexture("_MainTex", cache.rgbTextureArray);
            winterMat.SetTexture("_HTextures", cache.heightmapTextureArray);
            winterMat.SetTexture("_NoDataTex", noDataTex);

            if (cache.forestText)
            {
                summerMat.SetTexture("_Forest", cache.forestText);
                winterMat.SetTexture("_Forest", cache.forestText);

                // Scale/Offset forest texture
                ForestConfig config = ReadForestConfig();
                summerMat.SetVector("_TillingOffsetForest", config.m_ScaleOffset);
                winterMat.SetVector("_TillingOffsetForest", config.m_ScaleOffset);
            }

            // Must come after material creation, since SetLimits writes _Limits into both
            // materials.
            SetLimits(ReadTerrainBoundariesData(ConfigurationManager.boundariesFilePath));
            StartCoroutine(cache.BuildStaticData());

            return WorldModuleState.CacheInitLaunched;
        }

        /// <summary>
        /// Sets Offset so that the terrain's top-left GPS corner lands on the root's corner at
        /// world x -2500, z 2500. Example with top-left (1000, 2000): Offset = (-2500, 2500)·128 −
        /// (1000, 2000) = (-321000, 318000). GPSToWorld of that corner then gives x = (1000 −
        /// 321000)/128 = −2500 and z = (2000 + 318000)/128 = 2500. It needs Scale from BaseInit.
        /// </summary>
        public void SetLimits(TerrainBoundaries? tBounds)
        {
            if (tBounds != null)
            {
                // Get topLeft Terrain corner (GPS)
                Vector2 tmntBoundsOrigin = new Vector2((float)tBounds.Value.xTopLeft, (float)tBounds.Value.yTopLeft);
                // producing an offset vector (GPS)
                Vector2 tmntBoundsOffset = (tmntBoundsOrigin - new Vector2(-2500.0f, 2500.0f) / Scale) * -1.0f;

                // Set an offset to change world-space coords bias
                Offset = tmntBoundsOffset;

                // The visible GPS rectangle is converted to world space and packed as (xmin, xmax,
                // zmin, zmax) for the shaders' _Limits.
                Vector3 worldLowBound = GPSToWorld(new GPSCoords(tBounds.Value.xmin, tBounds.Value.ymin));
                Vector3 worldHighBound = GPSToWorld(new GPSCoords(tBounds.Value.xmax, tBounds.Value.ymax));
                Vector4 worldLimits = new Vector4(worldLowBound.x, worldHighBound.x, worldLowBound.z, worldHighBound.z);
                summerMat.SetVector("_Limits", worldLimits);
                winterMat.SetVector("_Limits", worldLimits);
            }
            // if there is no boundaries file, use ConfigurationManager terrain offset and limits to set limits
            else
            {
                // Without a boundaries file, the configured offset goes through the same formula,
                // while the configured limits are passed to the shaders unconverted.
                Vector2 offset = ConfigurationManager.GetTerrainOffset();

                Offset = (offset - new Vector2(-2500.0f, 2500.0f) / Scale) * -1.0f;

                Vector4 worldLimits = ConfigurationManager.GetTerrainLimits();
                summerMat.SetVector("_Limits", worldLimits);
                winterMat.SetVector("_Limits", worldLimits);
            }
        }

        public WorldModuleState WaitForCacheInit()
        {
            if (!cache.isReady)
            {
                return WorldModuleState.WaitingForCacheInit;
            }
            else
            {
                return WorldModuleState.CacheInitialized;
            }
        }

        /// <summary>
        /// Keeps the previous set, rebuilds nodeset from the root using the viewer's position and
        /// forward direction, and copies it into a new nodes list. For a root 5000 wide, extents of
        /// 2500 give a diagonal of √(2·2500²) ≈ 3535.5. Listeners are notified only when the set
        /// differs from the previous one or an update was forced. Without a quadtree, nodeset is
        /// left uncleared and nodes repeats it.
        /// </summary>
        WorldModuleState LaunchRenderSetOfNodeCalculation()
        {
            if (Qt != null)
            {
                lastNodeset = new HashSet<string>(nodeset);
                nodeset.Clear();
                float qtExtent = Qt.GetAABB("0").extents.x;
                float qtDiag = Mathf.Sqrt(2.0f * (qtExtent * qtExtent));
                int qtDepth = 0;
                BuildRenderSetOfNode_rec_opt("0", qtDepth, qtDiag, viewer.position, viewer.forward);
            }
            else
            {
                Debug.LogError("BuildRenderSetOfNode: Null QuadTree Error");
            }

            nodes = new List<string>(nodeset);

            if (!nodeset.SetEquals(lastNodeset) || forceUpdate)
            {
                forceUpdate = false;
                for (int i = 0; i < nodeUpdtListeners.Count; i++)
                {
                    nodeUpdtListeners[i].UpdateActiveNodes(nodes);
                }


            }

            return WorldModuleState.NodeListJustComputed;
        }

        /// <summary>
        /// The sizes match. 16000 elements of 16 bytes hold 256000 bytes, exactly the 64000 floats
        /// of mSaveData. 8000 × 16 = 128000 bytes, the 32000 ints of mSaveHeaders. So each SetData
        /// call fills its buffer completely. Both materials get the same buffers.
        /// </summary>
        WorldModuleState InitGPUBuffers()
        {
            mSaveData = new float[64000];
            mSaveHeaders = new int[32000];

            segmentsBuffer = new ComputeBuffer(16000, 16, ComputeBufferType.Default);
            headersBuffer = new ComputeBuffer(8000, 16, ComputeBufferType.Default);

            winterMat.SetBuffer("_Segments", segmentsBuffer);
            winterMat.SetBuffer("_Headers", headersBuffer);
            summerMat.SetBuffer("_Segments", segmentsBuffer);
            summerMat.SetBuffer("_Headers", headersBuffer);

            return WorldModuleState.GPUBuffertsInitialized;
        }

        /// <summary>
        /// Runs only when both pending arrays were handed in. Array.Copy throws if a pending array
        /// is longer than its save array. Entries past a shorter array's length keep their earlier
        /// values, and the whole save array is uploaded each time.
        /// </summary>
        WorldModuleState SetGPUBuffers()
        {
            if (mHeadersBufferFromZoneModule != null && mDataBufferFromZoneModule != null)
            {
                Array.Copy(mDataBufferFromZoneModule, mSaveData, mDataBufferFromZoneModule.Length);
                Array.Copy(mHeadersBufferFromZoneModule, mSaveHeaders, mHeadersBufferFromZoneModule.Length);

                headersBuffer.SetData(mSaveHeaders);
                segmentsBuffer.SetData(mSaveData);

                mHeadersBufferFromZoneModule = null;
                mDataBufferFromZoneModule = null;
            }

            return WorldModuleState.GPUBuffertsJustSet;
        }

        WorldModuleState WorldModuleStateUpdateMeshData()
        {
            return WorldModuleState.MeshDataJustUpdated;
        }

        /// <summary>
        /// Stores the caller's arrays without copying. They are uploaded at the next TexturesReady
        /// step of Update, so changes made to them before then are what reaches the GPU.
        /// </summary>
        public void RefreshZoneBuffer(int[] pHeaderBuffer, float[] pDataBuffer)
        {
            mHeadersBufferFromZoneModule = pHeaderBuffer;
            mDataBufferFromZoneModule = pDataBuffer;
        }

        /// <summary>
        /// Fits the tile's BoxCollider to the node's altitude range. The 10-unit x and z size,
        /// times the tile's local scale of 0.1 × node width, spans the node's width. Example: a min
        /// altitude of 1280 and a max of 2560 give a centre 15 world units up, converted to local
        /// space, and a height of 10. Without static data or an on-disk heightmap, the collider
        /// keeps its existing values, which for a reused tile are those of its previous node.
        /// </summary>
        void SetTileAABB(GameObject tile, string nodeIdent)
        {
            Vector3 pos = Vector3.zero;
            Vector3 size = new Vector3(10f, 0f, 10f);

            if (cache.nodeStaticDataDict.ContainsKey(nodeIdent))
            {
                NodeStaticData nodeData = cache.nodeStaticDataDict[nodeIdent];

                if (nodeData.heightmapExistsOnDisk)
                {
                    pos = tile.transform.InverseTransformPoint(tile.transform.position + new Vector3(0, (((float)nodeData.maxAltitude / 128f) + ((float)nodeData.minAltitude / 128f)) / 2f, 0));
                    size = new Vector3(size.x, (((float)nodeData.maxAltitude / 128f) - ((float)nodeData.minAltitude / 128f)), size.z);

                    // Only the height can be negative here, when maxAltitude is below minAltitude;
                    // the collider is then collapsed to zero.
                    if (size.x < 0 || size.y < 0 || size.z < 0)
                    {
                        size = Vector3.zero;
                        Debug.LogError("Error : bad minmax values for : " + nodeIdent + " (" + nodeData.minAltitude + ", " + nodeData.maxAltitude + "). Setting bounds to zero");
                    }

                    // A node whose maxAltitude equals -1000 gets 20 extra units of collider
                    // height.
                    if ((nodeData.maxAltitude == -1000))
                    {
                        size += Vector3.up * 20f;
                    }

                    tile.GetComponent<BoxCollider>().center = pos;
                    tile.GetComponent<BoxCollider>().size = size;
                }
            }
        }

        /// <summary>
        /// Places one pooled tile per selected node, growing the pool with new patch instances when
        /// needed. Each tile is moved to its node's centre, scaled to the node's footprint and
        /// named after the node. It also gets per-tile shader values: _TrueLOD, the zone header
        /// offset and count, and its texture array slot. Example: the 5000-wide root gets an x/z
        /// scale of 500, and a level-11 node about 2.44 wide gets about 0.244.
        /// </summary>
        WorldModuleState UpdateMeshData()
        {
            displayedTilesNb = 0;
            int i;
            for (i = 0; i < nodes.Count; i++)
            {
                propBlock.Clear();

                Bounds nodeBounds = Qt.GetAABB(nodes[i]);
                int nodeLevel = Qt.GetLevel(nodes[i]);

                // handle pool
                if (tiles.Count <= i)
                {
                    tiles.Add(Instantiate(patch, nodeBounds.center, Quaternion.identity));

                    // New tiles go on layer 8, the layer RaycastOnTerrain filters its hits by;
                    // their material follows the current season.
                    tiles[i].layer = 8;
                    tiles[i].transform.SetParent(transform);

                    if (isWinter)
                    {
                        tiles[i].GetComponent<MeshRenderer>().material = winterMat;
                    }
                    else
                    {
                        tiles[i].GetComponent<MeshRenderer>().material = summerMat;
                    }
                }

                tiles[i].SetActive(true);
                tiles[i].transform.position = nodeBounds.center;

                tiles[i].transform.localScale = new Vector3(nodeBounds.size.x * 0.1f, 1.0f, nodeBounds.size.z * 0.1f);
                propBlock.SetFloat("_TrueLOD", nodeLevel);
                // The node identifier as name is what GetTileNameUnder, RaycastOnTerrain and the
                // altitude lookups rely on to find a tile's data.
                tiles[i].name = nodes[i];

                ZoneModule zm;
                // The zone module is optional. Without it, the header offset and count are absent
                // from the cleared block and the material's own values apply.
                if (BaseApplication.GetModule<ZoneModule>(out zm))
                {
                    int zonesCount = zm.GetNbOfZonesToReadInHeader(nodes[i]);
                    int zonesOffset = zm.GetOffsetOf1stZoneInHeader(nodes[i]);
                    propBlock.SetInt("_OffsetInHeader", zonesOffset);
                    propBlock.SetInt("_CountInHeader", zonesCount);

                    winterMat.SetBuffer("_Segments", segmentsBuffer);
                    winterMat.SetBuffer("_Headers", headersBuffer);
                }

                SetTileAABB(tiles[i], nodes[i]);

                // A node that has no texture array slot yet is drawn with slot 0.
                if (cache.ident2texarrayMapper.ContainsKey(nodes[i]))
                {
                    propBlock.SetFloat("_TexArrayIdx", cache.ident2texarrayMapper[nodes[i]]);
                }
                else
                {
                    propBlock.SetFloat("_TexArrayIdx", 0);
                }

                displayedTilesNb++;
                tiles[i].GetComponent<MeshRenderer>().SetPropertyBlock(propBlock);
            }

            // i equals nodes.Count here, so every pooled tile not used in this pass is hidden.
            for (int j = i; j < tiles.Count; j++)
            {
                tiles[j].SetActive(false);
            }

            return WorldModuleState.MeshDataJustUpdated;
        }

        /// <summary>
        /// Measures distance from the viewer lowered by the node's highest point (maxAltitude/128).
        /// Example: a viewer at y 50 over a node with maxAltitude 1280 is measured from y 40. A
        /// node with no static data uses -1000, which raises the viewer by 1000. The caller
        /// compares the result with squared ranges.
        /// </summary>
        float SqrCameraNodeDistance_opt(string node, Vector3 viewPos)
        {
            float nodeMaxElevation = -1000;
            if (cache.nodeStaticDataDict.ContainsKey(node))
            {
                nodeMaxElevation = (float)cache.nodeStaticDataDict[node].maxAltitude / 128.0f;
            }
            Vector3 viewposOnAPlane = viewPos - Vector3.up * nodeMaxElevation;
            return Qt.SqrDistance(node, viewposOnAPlane);
        }

        /// <summary>
        /// Each visited node adds either itself or its four children, never both, so no node
        /// appears together with its children. A leaf, or a node whose centre lies more than
        /// diagLength behind the viewer along viewForward, is added whole. Otherwise it is split
        /// only if its squared distance is within both ranges[nodeLvl] and ranges[nodeLvl+1].
        /// Example at the root: a distance of 900 is within 1400 and 1000, so the root splits; 1200
        /// is within 1400 but not 1000, so it is kept.
        /// </summary>
        void BuildRenderSetOfNode_rec_opt(string node, int nodeLvl, float diagLength, Vector3 viewPos, Vector3 viewForward)
        {
            Bounds nodeAABB = Qt.GetAABB(node);
            float distance = SqrCameraNodeDistance_opt(node, viewPos);
            // Transform.forward has unit length, so the dot product is the centre's signed
            // distance along the view direction. diagLength is halved at each level down,
            // following the node size.
            if (Qt.IsLeaf(node) || Vector3.Dot(nodeAABB.center - viewPos, viewForward) <= -diagLength)
            {
                nodeset.Add(node);
            }
            else
            {
                float maxDist = ranges[nodeLvl];
                if (distance <= maxDist * maxDist)
                {
                    int newLevel = nodeLvl + 1;
                    float nextDist = ranges[newLevel];
                    if (distance <= nextDist * nextDist)
                    {
                        float newDiagL = diagLength * 0.5f;
                        for (int i = 0; i < 4; i++)
                        {
                            BuildRenderSetOfNode_rec_opt(Qt.GetChild(node, i), newLevel, newDiagL, viewPos, viewForward);
                        }
                    }
                    else
                    {
                        nodeset.Add(node);
                    }

                }
                else
                {
                    nodeset.Add(node);
                }
            }
        }

        /// <summary>
        /// Listeners are kept in order, and a listener added twice is notified twice.
        /// </summary>
        public void RegisterForActiveTilesNotification(INodeUpdateListener listener)
        {
            nodeUpdtListeners.Add(listener);
        }

        /// <summary>
        /// Casts straight down from 10000 units above the point against the "Terrain" layer and
        /// returns the name of the first collider hit. For a tile that name is its node identifier;
        /// nothing hit gives an empty string. It finds the tile currently displayed, at whatever
        /// level of detail.
        /// </summary>
        public string GetTileNameUnder(Vector3 pos)
        {
            RaycastHit hit;
            int RayMask = LayerMask.GetMask("Terrain");
            if (Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, RayMask))
            {
                return hit.collider.name;
            }
            return "";
        }

        /// <summary>
        /// Finds the finest-level node under a point by arithmetic alone, without colliders. It
        /// starts from centre (0,0) with half-size 2500, and each pass halves the size, picks a
        /// digit and moves the centre into that quadrant. The digit is 0 for x below centre and z
        /// above, 1 for x below and z not above, 2 for x not below and z above, and 3 for x not
        /// below and z not above. After 11 passes, characters 1 to 11 of the 12-character name are
        /// filled, and character 0 stays the root's '0'.
        /// </summary>
        public TileNameAndUV GetFinestTileNameAndUVUnder(Vector3 pos)
        {
            float minSize = 2500f / 1024f;
            StringBuilder tileName = new StringBuilder("000000000000", 12);
            float x = pos.x;
            float z = pos.z;
            float tminx = 0;
            float tminz = 0;
            float tsizex = 2500f;
            float tsizez = 5000f;
            int lodLevel = 0;
            float[] uv = new float[2];
            float t0x = 0, t0z = 0f;

            // Example for (100, 100). Pass 1 has x ≥ 0 and z > 0, so digit 2, centre (1250, 1250)
            // and uv 100/2500 = 0.04. Pass 2 has both below 1250, so digit 1, corner (0, 0) and uv
            // 0.08. The loop runs while tsizex ≥ 2500/1024, and the 11th pass starts exactly at
            // that value.
            while (tsizex >= minSize)
            {
                lodLevel++;
                tsizez = tsizex; // par défaut on garde l'aspect ratio
                tsizex *= 0.5f;

                if (x < tminx)
                {
                    t0x = tminx - tsizez;
                    if (z > tminz)
                    {
                        t0z = tminz;
                        tileName[lodLevel] = '0';
                        tminz += tsizex;
                    }
                    else
                    {
                        t0z = tminz - tsizez;
                        tileName[lodLevel] = '1';
                        tminz -= tsizex;
                    }
                    tminx -= tsizex;
                }
                else
                {
                    t0x = tminx;
                    if (z > tminz)
                    {
                        t0z = tminz;
                        tileName[lodLevel] = '2';
                        tminz += tsizex;
                    }
                    else
                    {
                        t0z = tminz - tsizez;
                        tileName[lodLevel] = '3';
                        tminz -= tsizex;
                    }
                    tminx += tsizex;
                }

                // t0x and t0z are the chosen child's low corner and tsizez is its width, so uv
                // lies in 0..1 for points inside the root. Only the last pass's values are
                // returned, and points outside ±2500 give uv outside that range.
                uv[0] = (x - t0x) / tsizez;
                uv[1] = (z - t0z) / tsizez;

            }

            return new TileNameAndUV(tileName.ToString(), uv[0], uv[1]);
        }


        /// <summary>
        /// The names come from the arithmetic descent, so they are always finest-level identifiers,
        /// regardless of which tiles are displayed.
        /// </summary>
        public String[] GetNonLODTileNameUnder(List<Vector3> pos)
        {
            String[] names = new string[pos.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = GetFinestTileNameAndUVUnder(pos[i]).name;
            }

            return names;
        }

        /// <summary>
        /// Returns where the downward ray meets the displayed tile, as fractions of its collider
        /// footprint in x and z, measured from its low corner. Example: a tile 39.06 wide (scale
        /// 3.906 × collider size 10) hit 9.77 right of its centre gives (9.77 + 19.53)/39.06 =
        /// 0.75. The collider centre is not used, and a miss returns (0, 0).
        /// </summary>
        public Vector2 GetTileTexCoordsUnder(Vector3 pos)
        {
            RaycastHit hit;
            int RayMask = LayerMask.GetMask("Terrain");
            if (Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, RayMask))
            {
                Transform tileTr = hit.transform;
                Vector3 colliderBoundsSize = hit.collider.gameObject.GetComponent<BoxCollider>().size;
                Vector3 localScaledBoundsOrigin_objSpace = new Vector3(
                    colliderBoundsSize.x * tileTr.localScale.x,
                    colliderBoundsSize.y * tileTr.localScale.y,
                    colliderBoundsSize.z * tileTr.localScale.z);
                Vector3 hitPosToBoundsOrigin_objSpace = hit.point - tileTr.position + localScaledBoundsOrigin_objSpace * 0.5f;
                return new Vector2(
                    hitPosToBoundsOrigin_objSpace.x / localScaledBoundsOrigin_objSpace.x,
                    hitPosToBoundsOrigin_objSpace.z / localScaledBoundsOrigin_objSpace.z);
            }
            return Vector2.zero;
        }

        /// <summary>
        /// When nothing is hit, the returned RaycastHit has a null collider, which callers can
        /// test.
        /// </summary>
        public RaycastHit GetRaycastHitFromTileUnder(Vector3 pos)
        {
            RaycastHit hit;
            int RayMask = LayerMask.GetMask("Terrain");
            Physics.Raycast(pos + Vector3.up * 10000, -Vector3.up, out hit, Mathf.Infinity, RayMask);
            return hit;
        }


        /// <summary>
        /// Per-point version that goes through the displayed tile and the streamed data instead of
        /// the on-disk heightmaps.
        /// </summary>
        public float[] GetAltitudeFromGround_deprec(Vector3[] pos)
        {
            float[] altitude = new float[pos.Length];

            for (int i = 0; i < pos.Length; i++)
            {
                altitude[i] = GetAltitudeFromGround(pos[i]);
            }

            return altitude;
        }

        /// <summary>
        /// Uses finest-level heightmaps read from disk. Projected ground heights are clamped to at
        /// least 0, so a point at y 3 over ground decoded as -2 reports 3.
        /// </summary>
        public float[] GetAltitudeFromGround(Vector3[] pos)
        {
            float[] altitude = new float[pos.Length];
            Vector3[] projPos = VerticalProjectPositionsOnTerrain(pos);

            for (int i = 0; i < pos.Length; i++)
            {
                altitude[i] = pos[i].y - projPos[i].y;
            }

            return altitude;
        }

        /// <summary>
        /// Returns the height of a point above the streamed heightmap of the displayed tile under
        /// it. The row is flipped, and 67-sample data skips a one-sample border. Example: uv (0.5,
        /// 0.25) gives row (int)(64 − 16 + 1) = 49 and column 33, so sample 49·67 + 33 = 3316 at
        /// byte 6632. A 67-sample raw value of 7536 decodes to (7536/6 − 1000)/128 = 2. Without
        /// data the point's own y is returned, and ground is not clamped here.
        /// </summary>
        public float GetAltitudeFromGround(Vector3 pos)
        {
            Vector2 uvCoords = GetTileTexCoordsUnder(pos);
            string nodeName = GetTileNameUnder(pos);

            if (cache.nodeStaticDataDict.ContainsKey(nodeName) && cache.nodeStreamedElevationDataDict.ContainsKey(nodeName))
            {
                byte[] nodeData = cache.nodeStreamedElevationDataDict[nodeName];

                if (cache.mntSideSize == 67)
                {
                    // from 65 to 67
                    int index = ((int)(64 - uvCoords.y * 64 + 1) * 67) + (int)(uvCoords.x * 64 + 1);

                    return pos.y - ((BitConverter.ToUInt16(nodeData, index * 2) / 6f) - 1000f) / 128f;
                }
                else
                {
                    int index = ((int)(64 - uvCoords.y * 64) * 65) + (int)(uvCoords.x * 64);
                    return pos.y - ((BitConverter.ToUInt16(nodeData, index * 2) - 1000f) / 128f);
                }

            }

            return pos.y;
        }


        /// <summary>
        /// Unlike the single-point overload, results are divided by the coordinate system's Scale,
        /// so a ground height of 2 world units is reported as 256.
        /// </summary>
        public float[] GetTerrainAltitudeUnder(Vector3[] pos)
        {
            float[] altitude = new float[pos.Length];
            Vector3[] projPos = VerticalProjectPositionsOnTerrain(pos);

            for (int i = 0; i < pos.Length; i++)
            {
                altitude[i] = projPos[i].y / BaseApplication.GetInstance().CoordSystem.Scale;
            }

            return altitude;
        }

        /// <summary>
        /// Returns world units from the streamed data of the displayed tile, clamped to at least 0.
        /// It also returns 0 when the tile or its data is missing. For 65-sample data, a raw 1256
        /// gives (1256 − 1000)/128 = 2.
        /// </summary>
        public float GetTerrainAltitudeUnder(Vector3 pos)
        {
            Vector2 uvCoords = GetTileTexCoordsUnder(pos);
            string nodeName = GetTileNameUnder(pos);
            float y = 0f;

            if (cache.nodeStaticDataDict.ContainsKey(nodeName) && cache.nodeStreamedElevationDataDict.ContainsKey(nodeName))
            {
                byte[] nodeData = cache.nodeStreamedElevationDataDict[nodeName];

                if (cache.mntSideSize == 67)
                {
                    int index = ((int)(64 - uvCoords.y * 64 + 1) * 67) + (int)(uvCoords.x * 64 + 1);
                    y = ((float)BitConverter.ToUInt16(nodeData, index * 2) / 6f - 1000f) / 128f;
                }
                else
                {
                    int index = ((int)(64 - uvCoords.y * 64) * 65) + (int)(uvCoords.x * 64);
                    y = ((float)BitConverter.ToUInt16(nodeData, index * 2) - 1000f) / 128f;
                }

                if (y < 0f)
                {
                    y = 0f;
                }
            }

            return y;
        }

        /// <summary>
        /// Returns maxAltitude as stored, before the division by 128 used elsewhere, or -1000 when
        /// the displayed tile has no static data.
        /// </summary>
        public int GetTerrainMaxAltitudeUnder(Vector3 pos)
        {
            string nodeName = GetTileNameUnder(pos);
            int y = -1000;

            if (cache.nodeStaticDataDict.ContainsKey(nodeName))
            {
                y = cache.nodeStaticDataDict[nodeName].maxAltitude;
            }

            return y;
        }

        /// <summary>
        /// Each heightmap file is read at most once per node within a call and kept in a local
        /// dictionary, so many points on one tile cost one read; nothing is kept between calls. A
        /// point over a node without an on-disk heightmap gets y 0, and decoded heights below 0
        /// become 0.
        /// </summary>
        public Vector3[] VerticalProjectPositionsOnTerrain(Vector3[] pos)
        {
            Dictionary<string, byte[]> heightmaps = new Dictionary<string, byte[]>();
            Vector3[] projPos = new Vector3[pos.Length];

            for (int i = 0; i < pos.Length; i++)
            {
                TileNameAndUV nodeAndUV = GetFinestTileNameAndUVUnder(pos[i]);
                string nodeName = nodeAndUV.name;
                int index;
                if (cache.mntSideSize == 67)
                {
                    index = ((int)(64 - nodeAndUV.uv[1] * 64 + 1) * 67) + (int)(nodeAndUV.uv[0] * 64 + 1);
                }
                else
                {
                    index = ((int)(64 - nodeAndUV.uv[1] * 64) * 65) + (int)(nodeAndUV.uv[0] * 64);
                }

                // if heightmap exists in dictionnary
                if (heightmaps.ContainsKey(nodeName))
                {
                    if (cache.mntSideSize == 67)
                    {
                        projPos[i] = new Vector3(pos[i].x, ((float)BitConverter.ToUInt16(heightmaps[nodeName], index * 2) / 6f - 1000f) / 128f, pos[i].z);
                    }
                    else
                    {
                        projPos[i] = new Vector3(pos[i].x, ((float)BitConverter.ToUInt16(heightmaps[nodeName], index * 2) - 1000f) / 128f, pos[i].z);

                    }

                    if (projPos[i].y < 0)
                    {
                        projPos[i] = new Vector3(projPos[i].x, 0, projPos[i].z);
                    }
                }
                else
                {
                    // if tile has heightmap on disk
                    if (cache.nodeStaticDataDict.ContainsKey(nodeName) && cache.nodeStaticDataDict[nodeName].heightmapExistsOnDisk)
                    {
                        string hPath = cache.nodeStaticDataDict[nodeName].hPath;
                        heightmaps.Add(nodeName, File.ReadAllBytes(hPath));

                        if (cache.mntSideSize == 67)
                        {
                            projPos[i] = new Vector3(pos[i].x, ((float)BitConverter.ToUInt16(heightmaps[nodeName], index * 2) / 6f - 1000f) / 128f, pos[i].z);
                        }
                        else
                        {
                            projPos[i] = new Vector3(pos[i].x, ((float)BitConverter.ToUInt16(heightmaps[nodeName], index * 2) - 1000f) / 128f, pos[i].z);

                        }

                        if (projPos[i].y < 0)
                        {
                            projPos[i] = new Vector3(projPos[i].x, 0, projPos[i].z);
                        }

                    }
                    // Else
                    else
                    {
                        projPos[i] = new Vector3(pos[i].x, 0, pos[i].z);
                    }
                }
            }

            return projPos;
        }

        /// <summary>
        /// Uses the same decoding as the array version but reads the heightmap file on every call.
        /// </summary>
        public Vector3 VerticalProjectPositionsOnTerrain(Vector3 pos)
        {
            TileNameAndUV nodeAndUV = GetFinestTileNameAndUVUnder(pos);
            string nodeName = nodeAndUV.name;
            int index;
            if (cache.mntSideSize == 67)
            {
                index = ((int)(64 - nodeAndUV.uv[1] * 64 + 1) * 67) + (int)(nodeAndUV.uv[0] * 64 + 1);
            }
            else
            {
                index = ((int)(64 - nodeAndUV.uv[1] * 64) * 65) + (int)(nodeAndUV.uv[0] * 64);
            }

            // if tile has heightmap on disk
            if (cache.nodeStaticDataDict.ContainsKey(nodeName) && cache.nodeStaticDataDict[nodeName].heightmapExistsOnDisk)
            {
                string hPath = cache.nodeStaticDataDict[nodeName].hPath;
                byte[] heightmap = File.ReadAllBytes(hPath);

                Vector3 projpos;
                if (cache.mntSideSize == 67)
                {
                    projpos = new Vector3(pos.x, ((float)BitConverter.ToUInt16(heightmap, index * 2) / 6f - 1000f) / 128f, pos.z);
                }
                else
                {
                    projpos = new Vector3(pos.x, ((float)BitConverter.ToUInt16(heightmap, index * 2) - 1000f) / 128f, pos.z);
                }

                if (projpos.y < 0)
                {
                    projpos = new Vector3(projpos.x, 0, projpos.z);
                }

                return projpos;

            }
            // Else
            else
            {
                return new Vector3(pos.x, 0, pos.z);
            }


        }


        public Vector2 GetOffset()
        {
            return Offset;
        }

        public float GetScale()
        {
            return Scale;
        }

        /// <summary>
        /// Example with Offset (-321000, 318000): longitude 1128, latitude 2128 and altitude 256
        /// map to ((1128 − 321000)/128, 256/128, (2128 + 318000)/128) = (−2499, 2, 2501).
        /// </summary>
        public Vector3 GPSToWorld(GPSCoords gpsCoords)
        {
            Vector3 res = Vector3.zero;
            res.x = gpsCoords.longitude + Offset.x;
            res.y = gpsCoords.altitude;
            res.z = gpsCoords.latitude + Offset.y;
            return res * Scale;
        }

        public Vector3[] GPSToWorld(GPSCoords[] gpsCoordsArray)
        {
            Vector3[] worldPositions = new Vector3[gpsCoordsArray.Length];

            for (int i = 0; i < gpsCoordsArray.Length; i++)
            {
                worldPositions[i] = GPSToWorld(gpsCoordsArray[i]);
            }

            return worldPositions;
        }

        /// <summary>
        /// The inverse of GPSToWorld: divide by Scale, then remove Offset from x and z; altitude is
        /// only divided.
        /// </summary>
        public GPSCoords WorldToGPS(Vector3 worldPosition)
        {
            return new GPSCoords(worldPosition.x / Scale - Offset.x, worldPosition.y / (Scale), worldPosition.z / Scale - Offset.y);
        }

        public GPSCoords[] WorldToGPS(Vector3[] worldPositions)
        {
            GPSCoords[] gpsCoordsList = new GPSCoords[worldPositions.Length];

            for (int i = 0; i < worldPositions.Length; i++)
            {
                gpsCoordsList[i] = WorldToGPS(worldPositions[i]);
            }

            return gpsCoordsList;
        }

        /// <summary>
        /// 0 and 1 show or hide the module, and 2 and 3 choose the summer or winter materials;
        /// other values do nothing.
        /// </summary>
        public void SetMode(int pIndex)
        {
            switch (pIndex)
            {
                case 0:
                    {
                        Activate();
                        break;
                    }
                case 1:
                    {
                        Deactivate();
                        break;
                    }
                case 2:
                    {
                        SetSummerMode();
                        break;
                    }
                case 3:
                    {
                        SetWinterMode();
                        break;
                    }
            }
        }

        /// <summary>
        /// Swaps the material on every pooled tile, hidden ones included, and does nothing when
        /// already in winter mode. Tiles created later pick their material from isWinter.
        /// </summary>
        public void SetWinterMode()
        {
            if (!isWinter)
            {
                for (int i = 0; i < tiles.Count; i++)
                {
                    tiles[i].GetComponent<MeshRenderer>().material = winterMat;
                }
                isWinter = true;

                Debug.Log("winter is coming");
            }
        }

        /// <summary>
        /// Unlike SetWinterMode, reassigns the material on every tile even when already in summer
        /// mode.
        /// </summary>
        public void SetSummerMode()
        {
            isWinter = false;

            for (int i = 0; i < tiles.Count; i++)
            {
                tiles[i].GetComponent<MeshRenderer>().material = summerMat;
            }
        }

        /// <summary>
        /// Returns the live pool, including hidden tiles past the current node count.
        /// </summary>
        public List<GameObject> GetTiles()
        {
            return tiles;
        }

        /// <summary>
        /// Walks each entry-to-exit segment in list order and returns the first point whose height
        /// above ground, from GetAltitudeFromGround, is below epsilon. The start is tested first;
        /// then stepNumber samples are taken at m·step from the start, the last a step short of the
        /// end. A hit is reported half a step back. Example: a 40-unit segment with 40 steps that
        /// first dips at sample 10 yields the point 9.5 units in. With no dip, the last segment's
        /// end is returned, and an empty list gives a default result with no tile.
        /// </summary>
        public RaymarchingResultStruct RaymarchTiles(List<RaymarchingStruct> tilesToRaymarch, float epsilon, int stepNumber)
        {
            for (int i = 0; i < tilesToRaymarch.Count; i++)
            {
                RaymarchingStruct raymarchData = tilesToRaymarch[i];
                String tileName = raymarchData.tileGameObject.name;
                Vector3 marchStart = raymarchData.start;
                Vector3 end = raymarchData.end;
                Vector3 marchVector = end - marchStart;
                Vector3 marchNormalVect = marchVector.normalized;
                float marchDistance = marchVector.magnitude;
                float marchStep = marchDistance / stepNumber;

                // Test march starting position
                if (GetAltitudeFromGround(marchStart) < epsilon)
                {
                    return new RaymarchingResultStruct(tilesToRaymarch[i].tileGameObject, marchStart);
                }
                else
                {
                    for (int m = 0; m < stepNumber; m++)
                    {
                        Vector3 samplingPos = marchStart + marchNormalVect * m * marchStep;
                        if (GetAltitudeFromGround(samplingPos) < epsilon)
                        {
                            return new RaymarchingResultStruct(tilesToRaymarch[i].tileGameObject, samplingPos + marchNormalVect * marchStep * -0.5f);

                        }

                    }
                }
            }
            if (tilesToRaymarch.Count > 0)
            {
                return new RaymarchingResultStruct(tilesToRaymarch[tilesToRaymarch.Count - 1].tileGameObject, tilesToRaymarch[tilesToRaymarch.Count - 1].end);
            }

            return new RaymarchingResultStruct();
        }

        /// <summary>
        /// Both buffers exist only after InitGPUBuffers has run.
        /// </summary>
        void OnApplicationQuit()
        {
            segmentsBuffer.Release();
            headersBuffer.Release();
        }

        public bool RaycastOnTerrain(Ray ray, out Vector3 collisionPoint)
        {
            GameObject testTile;
            return RaycastOnTerrain(ray, out collisionPoint, out testTile);
        }

        /// <summary>
        /// Builds a segment for each tile the ray passes through, from where the ray enters the
        /// tile's box to where it leaves. It then raymarches these segments against the streamed
        /// heightmaps with epsilon 0 and 40 steps. The exit point comes from a second ray cast back
        /// from 10000 units along the ray and matched to the same tile by name. When the raymarch
        /// yields no tile, the outputs are zero and null and the result is false.
        /// </summary>
        public bool RaycastOnTerrain(Ray ray, out Vector3 collisionPoint, out GameObject tile)
        {
            Vector3 eyePosition = ray.origin;
            int raycastingMask = LayerMask.GetMask("Terrain");
            float raycastingMaxDistance = 10000;

            // Physics.RaycastAll returns hits in no guaranteed order, hence the sort below, so
            // that segments are marched nearest first.
            RaycastHit[] hits = Physics.RaycastAll(ray, raycastingMaxDistance, raycastingMask, QueryTriggerInteraction.Ignore);

            // Order hits by their distance
            System.Array.Sort(hits, CompareHits);

            raymarchList.Clear();
            for (int i = 0; i < hits.Length; i++)
            {

                // only tile objects
                if (hits[i].transform.gameObject.layer == 8)
                {


                    // The dummies follow each processed hit, so after the loop they sit at the
                    // last tile's entry and exit points.
                    if (selectionEntryDummy != null)
                    {
                        selectionEntryDummy.position = hits[i].point;
                    }

                    if (selectionExitDummy != null)
                    {
                        Vector3 stupidVector = ray.GetPoint(10000);
                        Vector3 otherStupidVector = ray.direction * (-1f);
                        Ray otherStupidRay = new Ray(stupidVector, otherStupidVector);

                        // The reverse ray covers the same 10000 units back toward the origin, so
                        // its hit on a tile is where the forward ray leaves that tile's box.
                        RaycastHit[] hits2 = Physics.RaycastAll(otherStupidRay, raycastingMaxDistance, raycastingMask, QueryTriggerInteraction.Ignore);
                        if (hits2.Length > 0)
                        {
                            for (int j = 0; j < hits2.Length; j++)
                            {

                                if (hits2[j].transform.gameObject.name == hits[i].transform.gameObject.name)
                                {
                                    selectionExitDummy.position = hits2[j].point;

                                    raymarchList.Add(new RaymarchingStruct(hits[i].transform.gameObject, hits[i].point, hits2[j].point));
                                }
                            }
                        }
                    }

                }

            }

            RaymarchingResultStruct result = RaymarchTiles(raymarchList, .0f, 40);
            collisionPoint = Vector3.zero;
            tile = null;

            if (result.tileGameObject != null)
            {
                raymarchedCollision.position = result.point;

                collisionPoint = result.point;
                tile = result.tileGameObject;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Orders hits by ascending distance, for Array.Sort.
        /// </summary>
        public int CompareHits(RaycastHit x, RaycastHit y)
        {
            return x.distance.CompareTo(y.distance);
        }

        /// <summary>
        /// Returns the forest texture scale (x, y) and offset (z, w), defaulting to (1, 1, 0, 0).
        /// Values may use a comma or a dot as decimal separator and are parsed with the invariant
        /// culture, so "0,5" gives 0.5. A missing file logs an error and pauses the editor; the
        /// reader then throws, the exception is logged, and the defaults or already parsed values
        /// are returned.
        /// </summary>
        private ForestConfig ReadForestConfig()
        {
            ForestConfig config = new ForestConfig();
            config.m_ScaleOffset = new Vector4(1, 1, 0, 0);

            if (ConfigurationManager.forestConfigPath != "")
            {
                // Path.Combine with a single argument returns that path unchanged.
                string fpath = Path.Combine(ConfigurationManager.forestConfigPath);
                try
                {
                    if (!File.Exists(fpath))
                    {
                        Debug.LogError("No ConfigurationManager.forestConfigPath defined ! ");
                        Debug.Break();
                    }
                    using (StreamReader sr = new StreamReader(fpath))
                    {
                        string[] lines = sr.ReadToEnd().Split('\n');
                        // Parse all line of config file
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string[] valuePair = lines[i].Trim().Split('=');

                            if (valuePair.Length == 2)
                            {
                                float outFloat;
                                string parsingStr = valuePair[1].Trim().Replace(",", ".");
                                switch (valuePair[0].Trim())
                                {
                                    case "forest_scale_x":
                                        if (float.TryParse(parsingStr, NumberStyles.Float, CultureInfo.InvariantCulture, out outFloat))
                                            config.m_ScaleOffset.x = outFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_scale_x' field could not be parsed");
                                        break;
                                    case "forest_scale_y":
                                        if (float.TryParse(parsingStr, NumberStyles.Float, CultureInfo.InvariantCulture, out outFloat))
                                            config.m_ScaleOffset.y = outFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_scale_y' field could not be parsed");
                                        break;
                                    case "forest_offset_x":
                                        if (float.TryParse(parsingStr, NumberStyles.Float, CultureInfo.InvariantCulture, out outFloat))
                                            config.m_ScaleOffset.z = outFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_offset_x' field could not be parsed");
                                        break;
                                    case "forest_offset_y":
                                        if (float.TryParse(parsingStr, NumberStyles.Float, CultureInfo.InvariantCulture, out outFloat))
                                            config.m_ScaleOffset.w = outFloat;
                                        else
                                            Debug.LogError(fpath + ": 'forest_offset_y' field could not be parsed");
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(lines[i].Trim()))
                                    Debug.LogError("Syntax error in " + fpath + ": " + lines[i]);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(fpath + " could not be read:");
                    Debug.LogError(e.Message);
                }
            }

            return config;
        }

        /// <summary>
        /// Unity object conversion: true only when the cache holds a live forest texture.
        /// </summary>
        public bool HasForest()
        {
            return cache.forestText;
        }
    }
}
