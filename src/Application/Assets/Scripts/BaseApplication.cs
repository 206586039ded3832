/*
 * Boots the application as a Unity singleton. Awake stores the instance, then the Start coroutine
 * runs a fixed sequence of steps: world, data download and load, media, camera, touch, the
 * subclass's InitApp, menus, then each configurable module. Most steps go through Time, which sets
 * the loading message and main progress, runs the step as a nested coroutine and records its
 * duration. Modules created along the way are added to mAllModules, which GetModule and GetModules
 * read. SwitchApplication reloads configuration, data and style, keeps the viewer alive and loads
 * another scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using Terrain_AutoDDS;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/**
*\~english
* @class BaseApplication
* @brief The application is the root of the framework, the central element.
*
*
*\~french
* @class BaseApplication
* @brief L'application est la racine du framework, l'élément central.
*/

public abstract class BaseApplication : MonoBehaviour
{
    //  Attributs
    protected static BaseApplication mInstance;                         ///< Singleton de l'application
    /// <summary>
    /// Filled in Start's order by DefaultSetup and SetupDownloadModule; GetModule returns the first
    /// entry matching a type, so this order decides which module wins when two match.
    /// </summary>
    protected List<IModule> mAllModules = new List<IModule>();          ///< Ensemble de tous les modules chargés
    /// <summary>
    /// Taken from an existing WorldModule or created in SetupWorld; SetupCamera parents it under
    /// the camera, and SwitchApplication detaches it and keeps it across the scene load.
    /// </summary>
    protected GameObject viewer;

    /// <summary>
    /// Each entry is a line such as "POIModule done in 42ms", appended after a timed step.
    /// </summary>
    private List<string> loadTimes = new List<string>();

    //subroutine
    protected delegate IEnumerator Setup(string pObjName = "");

	protected bool mIsSwitchingState = false;

	//  Méthodes
	public static BaseApplication GetInstance()
    {
        // Null until Awake has run; GetModule dereferences it, so calling GetModule earlier fails
        // with a NullReferenceException.
        return mInstance;
    }

    /// <summary>
    /// Filled during Start: Disp3D first, WorldMng and CoordSystem in SetupWorld, CameraMgr in
    /// SetupCamera, TouchMng in SetupTouch. MenuMgr and MainCanvas are not assigned in this class,
    /// yet MenuMgr.Setup and SetupDownloadModule use them, so they must be set before those steps.
    /// </summary>
    public IWorldManager WorldMng { get; protected set; }
    public ICoordinatesSystem CoordSystem { get; protected set; }
    public TouchManager TouchMng { get; protected set; }
    public CameraManager CameraMgr { get; protected set; }
    public Displayer3D Disp3D { get; protected set; }
    public MenuManager MenuMgr { get; protected set; }
    public Canvas MainCanvas { get; protected set; } 

    /// <summary>
    /// InitApp runs after camera and touch exist and just before MenuMgr.Setup; StartApp is awaited
    /// after the download module and before PDFModule.
    /// </summary>
    protected abstract void InitApp();
    protected abstract IEnumerator StartApp();

    protected virtual void Awake()
    {
		// Set in Awake so other objects can reach it through GetInstance from their own Start; a
		// second instance's Awake would overwrite it.
		mInstance = this;
    }

    protected virtual IEnumerator Start()
    {
        Stopwatch total = new Stopwatch();
        Stopwatch stopWatch = new Stopwatch();

        total.Start();

        Cursor.visible = false;

        Disp3D = new Displayer3D();

        // Waits one frame before the loading screen starts updating.
        yield return null;

        LoadingManager.SetInfo("Démarrage de l'application...");
        LoadingManager.SetMainCompletion(0.0f);
        LoadingManager.SetSecondCompletion(0.0f, false);
        // The float is the main progress shown during this step; later values mostly rise but not
        // strictly, since TouchManager at 0.4 follows CameraManager at 0.5.
        yield return StartCoroutine(Time(SetupWorld, "WorldManager", "Chargement du monde ...", 0.02f));

        LoadingManager.SetInfo("Téléchargement des données...");
        LoadingManager.SetMainCompletion(0.15f);
        LoadingManager.SetSecondCompletion(0.0f, false);
        // These three steps take no name argument, so they are timed inline rather than through
        // Time.
        stopWatch.Start();
        yield return StartCoroutine(DataDownloader.Setup());
        stopWatch.Stop();
        loadTimes.Add(string.Format("Datas downloading done in {0}ms",stopWatch.ElapsedMilliseconds));
        
        

        LoadingManager.SetInfo("Chargement des données ...");
        LoadingManager.SetMainCompletion(0.25f);
        LoadingManager.SetSecondCompletion(0.0f, false);
        // Reset before Start keeps each elapsed value to this step alone instead of accumulating
        // the previous one.
        stopWatch.Reset(); stopWatch.Start();
        yield return StartCoroutine(DataManager.GetInstance().Setup());
        stopWatch.Stop();
        loadTimes.Add(string.Format("Datas loading done in {0}ms", stopWatch.ElapsedMilliseconds));

        LoadingManager.SetInfo("Chargement des médias ...");
        LoadingManager.SetMainCompletion(0.4f);
        LoadingManager.SetSecondCompletion(0.0f, false);
        stopWatch.Reset(); stopWatch.Start();
        yield return StartCoroutine(MediaManager.GetInstance().Setup());
        stopWatch.Stop();
        loadTimes.Add(string.Format("Medias loading done in {0}ms", stopWatch.ElapsedMilliseconds));




        // Runs only after data and media are loaded and before the camera exists; null is passed
        // as the no-data tile.
        WorldMng.SetNoDataTile(null);
        WorldMng.SetTree();



        // Camera must come before touch, because SetupTouch passes CameraMgr, which stays null
        // until SetupCamera assigns it.
        yield return StartCoroutine(Time(SetupCamera,"CameraManager", "Chargement du module de vision ...", 0.5f));

        yield return StartCoroutine(Time(SetupTouch,"TouchManager", "Module d'interaction utilisateur en cours de chargement ...", 0.4f));

        InitApp();



        // Update global information
        MenuMgr.Setup();



        // Each DefaultSetup creates its module only if the configuration enables the name given
        // here; that name also selects the style. CamRotatorModule is registered under
        // "RotatorModule", so that is the key looked up.
        yield return StartCoroutine(Time(DefaultSetup<BorderingCloudsModule>,"BorderingCloudsModule", "BorderingCloudsModule ...", 0.45f));

        yield return StartCoroutine(Time(DefaultSetup<POIModule>,"POIModule", "Chargement des points à visiter ...", 0.5f));

        yield return StartCoroutine(Time(DefaultSetup<TrackModule>,"TrackModule", "Chargement des chemins ...",0.55f));

        yield return StartCoroutine(Time(DefaultSetup<ZoneModule>,"ZoneModule", "Chargement des zones ...",0.6f));

        yield return StartCoroutine(Time(DefaultSetup<Object3DModule>,"Object3DModule", "Chargement des objets 3D ...", 0.65f));

        yield return StartCoroutine(Time(DefaultSetup<LandmarkModule>,"LandmarkModule", "Chargement du nom des villes ...", 0.7f));
        
		yield return StartCoroutine(Time(DefaultSetup<WeatherModule>,"WeatherModule", "Récupération de la météo ...", 0.78f));

        yield return StartCoroutine(Time(DefaultSetup<SimulationModule>,"SimulationModule", "Module de visite en cours de chargement ...", 0.83f));

		yield return StartCoroutine(Time(DefaultSetup<POVModule>,"POVModule", "Nous cherchons les meilleures vues ...", 0.84f));

		yield return StartCoroutine(Time(DefaultSetup<StatisticModule>,"StatisticModule", "Module statistique, initialisation ...", 0.85f));
        
		yield return StartCoroutine(Time(DefaultSetup<OpenCloseModule>,"OpenCloseModule", "Chargement des ouverture/fermerture ...", 0.87f));

        yield return StartCoroutine(Time(DefaultSetup<YouAreHerePOI>,"YouAreHerePOI", "Nous vous recherchons ...", 0.9f));

        yield return StartCoroutine(Time(DefaultSetup<DynamicScreenModule>, "DynamicScreenModule", "Chargement de l'écran dynamique ...", 0.91f));

        yield return StartCoroutine(Time(DefaultSetup<CamRotatorModule>,"RotatorModule", "Recherche du nord ...", 0.95f));

        yield return StartCoroutine(Time(DefaultSetup<CompassModule>,"CompassModule", "Chargement de la boussole ...", 0.96f));

        yield return StartCoroutine(Time(DefaultSetup<WebcamModule>,"WebcamModule", "WebcamModule ...", 0.98f));

		// Built from a prefab rather than by DefaultSetup, so it is not gated by the
		// configuration.
		yield return StartCoroutine(Time(SetupDownloadModule,"DlModule", "Chargement du module de mails...", 0.99f));

		// PDFModule is set up after StartApp, so it is not yet in mAllModules while StartApp runs.
		yield return StartCoroutine(StartApp());

        yield return StartCoroutine(Time(DefaultSetup<PDFModule>, "PDFModule", "PDFModule ...", 0.99f));

        LoadingManager.Close();
    }

    /// <summary>
    /// Scans mAllModules in insertion order and returns the first module assignable to T; with no
    /// match, module stays default(T) and the result is false, as when a module was disabled in the
    /// configuration.
    /// </summary>
    public static bool GetModule<T>(out T module)
    {
        module = default(T);
        foreach(IModule iModule in GetInstance().mAllModules)
        {
            if(iModule is T)
            {
                module = (T)iModule;
                return true;
            }
        }
        return false;
    }

    public List<IModule> GetModules()
    {
        // Returns a copy, so callers cannot add or remove entries of the shared list, though the
        // modules themselves are shared.
        return new List<IModule>(mAllModules);
    }

    protected IEnumerator DefaultSetup<T>(string GameObjectName) where T : MonoBehaviour, IModule
    {
        // A disabled module gets no GameObject and is never registered.
        if (ConfigurationManager.GetModuleActivation(GameObjectName))
        {
            Transform child = new GameObject(GameObjectName).transform;
            T module = child.gameObject.AddComponent<T>();

            // Registration and Activate wait until the module's Setup coroutine finishes; it
            // receives every data node from DataManager.
            yield return StartCoroutine(module.Setup(Style.GetStyle(GameObjectName), DataManager.GetInstance().GetAllNode()));

            mAllModules.Add(module);
            module.Activate();
        }
    }

    /// <summary>
    /// The yield after updating the loading screen lets the new message and progress render for a
    /// frame; the stopwatch starts after it, so only the step's own coroutine is measured.
    /// </summary>
    protected IEnumerator Time(Setup pSetup, string objName, string pDisplayMsg,float pMainCompletion)
    {
        LoadingManager.SetInfo(pDisplayMsg);
        LoadingManager.SetMainCompletion(pMainCompletion);
        LoadingManager.SetSecondCompletion(0.0f, false);
        yield return null;
        Stopwatch watch = new Stopwatch();
        watch.Start();
        yield return StartCoroutine(pSetup(objName));
        watch.Stop();
        loadTimes.Add(string.Format(objName + " done in {0}ms", watch.ElapsedMilliseconds));
    }

    protected IEnumerator SetupWorld(string pName)
    {
        // An existing WorldModule is reused with its viewer and coordinate system, skipping style
        // setup and the readiness wait.
        WorldModule world = FindObjectOfType<WorldModule>();
        if(world != null)
        {
            WorldMng = world;
            viewer = world.viewer.gameObject;
            CoordSystem = world.gameObject.GetComponent<ICoordinatesSystem>();
            yield break;
        }
        GameObject wObj = new GameObject(pName);
		viewer = new GameObject("Viewer");
		string lFormat = ConfigurationManager.GetTerrainFormat();
        WorldMng = wObj.AddComponent<WorldModule>();
        (WorldMng as WorldModule).viewer = viewer.transform;
        CoordSystem = wObj.GetComponent<ICoordinatesSystem>();
        // A setup error is only reported on the loading screen; Activate and the readiness loop
        // still run afterwards.
        try
        {
            WorldMng.Setup(Style.GetStyle("WorldModule"));

        }
        catch
        {
            LoadingManager.SetInfo("Une erreur est survenue au chargement du monde, vérifier la configuration.");
        }
        WorldMng.Activate();
        // Polls once per frame; if the world never reports ready, Start stays here.
        while(!WorldMng.IsReady())
        {
            yield return null;
        }
        yield return null;
    }

    protected IEnumerator SetupTouch(string pName)
    {
        GameObject tObj = new GameObject(pName);
        TouchMng = tObj.AddComponent<TouchManager>();
        TouchMng.Setup(CameraMgr);
        TouchMng.Activate();
        yield return null;
    }

    protected IEnumerator SetupCamera(string pName)
    {
        // A zero vector means keep the current resolution; otherwise a full-screen window is set
        // at the configured size with the current refresh rate, and only when width or height
        // differ, so 1920x1080 on a 1920x1080 screen makes no call.
        Vector2 lResolution = ConfigurationManager.GetScreenResolution();
        if (lResolution != Vector2.zero)
        {
            Resolution lNewRes = new Resolution();
            lNewRes.width = (int)lResolution.x;
            lNewRes.height = (int)lResolution.y;
            lNewRes.refreshRate = Screen.currentResolution.refreshRate;

            if (lNewRes.width != Screen.currentResolution.width || lNewRes.height != Screen.currentResolution.height)
            {
                Screen.SetResolution(lNewRes.width, lNewRes.height, FullScreenMode.FullScreenWindow, lNewRes.refreshRate);
            }
        }

        GameObject cObj = new GameObject(pName);
        CameraMgr = cObj.AddComponent<CameraManager>();
        CameraMgr.Setup(WorldMng);

        // Zero local position and identity rotation make the viewer follow the camera exactly.
        viewer.transform.SetParent(CameraMgr.transform);
        viewer.transform.localPosition = Vector3.zero;
        viewer.transform.localRotation = Quaternion.identity;

        CameraMgr.Activate();

        yield return null;
    }

    protected IEnumerator SetupDownloadModule(string pName)
    {
        // Scale against a 1920-pixel reference width: an int divided by a float gives float
        // division, so 1280 wide yields about 0.667.
        float ratio = UnityEngine.Screen.width / 1920f;

        GameObject main = Instantiate(Resources.Load<GameObject>("DownloadModule"));
        main.transform.SetParent(MainCanvas.transform);
        // Zero offsets stretch the panel to fill its anchors inside MainCanvas.
        main.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        main.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        main.transform.localScale = Vector3.one * ratio;

        DownloadModule dlModule = main.GetComponent<DownloadModule>();
        // Setup is started but not awaited; Deactivate and registration happen while it may still
        // be running.
        StartCoroutine(dlModule.Setup(Style.GetStyle("DownloadModule"), null));
        dlModule.Deactivate();

        mAllModules.Add(dlModule);
        yield return null;
    }

	/// <summary>
	/// The viewer is detached first because Unity's DontDestroyOnLoad applies to root objects; this
	/// keeps it alive while the camera it was parented to is unloaded with the scene.
	/// </summary>
	public void SwitchApplication(string configPath="", string stylePath="")
	{
		LoadingManager.SetInfo("Chargement de l'application");
		ConfigurationManager.ChangeConfiguration(configPath);

        DataManager.GetInstance().Reset();

		Style.Reset(stylePath);

		viewer.transform.SetParent(null);

		

		DontDestroyOnLoad(viewer);


		SimpleListMenu.ClearSavePosition();
		SimpleListMenu.ClearStock();


		
		SceneManager.LoadScene("SelectTemplate");
	}
}
