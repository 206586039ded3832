/*
 * Base MonoBehaviour for menu navigation. Subclasses supply Setup, NavigateTo(url) and
 * UpdateLanguage. The base class handles picking map objects from a touch or click, falls back to
 * zone selection, and returns to "/" after inactivity. It also creates menus from templates.
 * OnTouchClick prefers a clickable point, then the nearest selectable track within 40 pixels on
 * screen, then the zone under the terrain point, and navigates through the application's MenuMgr.
 * Update runs the timeout check every frame.
 */
using System.Collections.Generic;
using UnityEngine;


public abstract class MenuManager : MonoBehaviour
{
    public abstract void Setup();

    /// <summary>
    /// Created in Start, so it is null until Start has run.
    /// </summary>
    public Transform Trash { get; protected set; }

    public string CurrentUrl { get; protected set; }

    /// <summary>
    /// Starting at float.MaxValue makes Time.time minus it negative, so the timeout cannot fire
    /// before the first input.
    /// </summary>
    protected float mLastInteractionTime = float.MaxValue;

    protected MenuManager()
    {
    }

    void Start()
    {
        Trash = new GameObject("Trash").transform;
    }

    /// <summary>
    /// Navigate to menu matching the URL
    /// </summary>
    /// <param name="url">URL</param>
    public abstract void NavigateTo(string url);

    public virtual void NavigateTo(DataNode pNode)
    {
        NavigateTo(pNode.Url);
    }

    /// <summary>
    /// Update the language
    /// </summary>
    public abstract void UpdateLanguage();

    public virtual void OnTouchClick(Vector2 pPosition)
    {
        // Clicks over UI elements are ignored.
        if (Utils.IsPointerOverUIObject())
            return;

        Ray r = BaseApplication.GetInstance().CameraMgr.ScreenPointToRay(pPosition);
        r.origin += -r.direction * 10;
        RaycastHit[] hits = Physics.RaycastAll(r);

        var lDistancePrior = new List<MapObject>();
        r.origin += r.direction * 10;
        bool lAlreadyDone = false;
        foreach (var hit in hits)
        {
            // RaycastAll results are not sorted by distance, so the default choice, the first
            // entry, is whichever hit is returned first.
            var lSelectable = hit.collider.gameObject.GetComponentInChildren<PritetroSelectable>();
            if (lSelectable != null)
            {
                lDistancePrior.Add(lSelectable.mapObj);
            }
        }
        if (!lAlreadyDone)
        {
            if (lDistancePrior.Count > 0)
            {
                var lChosenOne = lDistancePrior[0];
                var lDistanceTracks = new List<Track>();
                var lCanSelectTrack = true;
                foreach (var lMap in lDistancePrior)
                {
                    // The first clickable point wins outright and rules out choosing a track.
                    if (lMap is Point && lMap.gameObject != null && lMap.gameObject.GetComponentInChildren<PritetroSelectable>().isClickable)
                    {
                        lChosenOne = lMap;
                        lCanSelectTrack = false;
                        break;
                    }
                    if (lMap is Track)
                    {
                        var lTrack = lMap as Track;
                        // A track is eligible when it has no data, no "selectable" flag, or a flag
                        // set to true.
                        if (lTrack.Data == null || lTrack.Data.FunctionNode["selectable"] == null || lTrack.Data.FunctionNode["selectable"].AsBool)
                        {
                            lDistanceTracks.Add(lTrack);
                        }
                    }
                }
                if (lCanSelectTrack && lDistanceTracks.Count > 0)
                {
                    Vector3 lPoint;
                    BaseApplication.GetInstance().WorldMng.RaycastOnTerrain(r, out lPoint);

                    float lMinDistance = float.MaxValue, lDistance;
                    Vector3 lPointOnTrack = Vector3.zero;
                    for (int i = 0; i < lDistanceTracks.Count; i++)
                    {
                        // The track whose point set lies closest to the terrain hit point is
                        // chosen.
                        var lNearestPoint = Mathfx.GetNearestPoint(lPoint, lDistanceTracks[i].Points, out lDistance);
                        if (lDistance < lMinDistance)
                        {
                            lChosenOne = lDistanceTracks[i];
                            lMinDistance = lDistance;
                            lPointOnTrack = lNearestPoint;
                        }
                    }
                    var lCam = BaseApplication.GetInstance().CameraMgr;
                    Vector3 lTarget = lCam.WorldToScreenPoint(lPoint);
                    Vector3 lTrack = lCam.WorldToScreenPoint(lPointOnTrack);
                    lTarget.z = 0;
                    lTrack.z = 0;
                    var lDistPixels = Vector3.Distance(lTarget, lTrack);
                    // Example: a terrain point at screen (100,100) and its track point at
                    // (130,140) are 50 pixels apart, more than 40, so zone selection takes over.
                    if (lDistPixels > 40)
                    {
                        ZoneSelection(r);
                        return;
                    }
                }
                // Nothing happens when the chosen object has no data or is flagged not selectable,
                // which guarantees Data is non-null at the navigation below.
                if (lChosenOne != null && (lChosenOne.Data == null || (lChosenOne.Data.FunctionNode["selectable"] != null && !lChosenOne.Data.FunctionNode["selectable"].AsBool)))
                {
                    return;
                }

                BaseApplication.GetInstance().MenuMgr.NavigateTo(lChosenOne.Data.Url);

            }
            else
            {
                ZoneSelection(r);
            }
        }
    }
    
    protected virtual void ZoneSelection(Ray pRay)
    {
        Vector3 lPoint;
        GameObject lZoneObject;
        ZoneModule lZoneModule;
        // Requires both a terrain hit and a registered ZoneModule. The first zone returned for the
        // hit point and hit object's name is opened.
        if (BaseApplication.GetInstance().WorldMng.RaycastOnTerrain(pRay, out lPoint, out lZoneObject) && BaseApplication.GetModule(out lZoneModule))
        {
            if (lZoneObject != null)
            {
                var lZoneNode = lZoneModule.GetHorizontallyNearestZoneFromWorldPoint(lPoint, lZoneObject.name);

                if (lZoneNode.Length > 0)
                {
                    BaseApplication.GetInstance().MenuMgr.NavigateTo(lZoneNode[0].Url);
                }
            }
        }
    }

    protected virtual void CheckTimeOut()
    {
        // Any touch or held left mouse button counts as interaction.
        if (Input.touchCount > 0 || Input.GetMouseButton(0))
        {
            mLastInteractionTime = Time.time;
        }

        // Once past the timeout, nothing resets the timestamp here, so the navigation check and
        // the screen activation repeat every frame until the next input.
        if (Time.time - mLastInteractionTime > ConfigurationManager.Timeout)
        {
            if (CurrentUrl != "/")
            {
                NavigateTo("/");
            }

            DynamicScreenModule lScreen;
            if (BaseApplication.GetModule(out lScreen))
            {
                lScreen.Activate();
            }
        }
    }

    protected virtual void Update()
    {
        CheckTimeOut();
    }


    public IMenu<InfosEnum, InfosEnum> CreateMenu(DataNode lNode, Transform parent)
    {
        GameObject go;
        // The node's main template is instantiated. Init with the node's main style runs only when
        // an IMenu was obtained; otherwise null is returned.
        var menu = (IMenu<InfosEnum, InfosEnum>)Utils.CreateObjectWithInterface(lNode.Behaviour.MainTemplate, typeof(IMenu<InfosEnum, InfosEnum>), out go);
        if (menu != null)
        {
            menu.Init(lNode, parent, lNode.Behaviour.MainStyle);
        }

        return menu;
    }

    public IMenu<InfosEnum, InfosEnum> CreateFirstMenu(DataNode lNode, Transform parent, string TemplateName, Style pStyle)
    {
        GameObject go;
        // Unlike CreateMenu, the template and style are explicit. The menu is reparented after
        // Init, and a Button on its root, if present, navigates to the node's URL.
        var menu = (IMenu<InfosEnum, InfosEnum>)Utils.CreateObjectWithInterface(TemplateName, typeof(IMenu<InfosEnum, InfosEnum>), out go);
        if (menu != null)
        {
            menu.Init(lNode, parent, pStyle);
            menu.RectTr.SetParent(parent);
            UnityEngine.UI.Button but = menu.RectTr.GetComponent<UnityEngine.UI.Button>();
            if (but != null)
            {
                but.onClick.AddListener(delegate { NavigateTo(lNode.Url); });
            }
        }

        return menu;
    }
}
