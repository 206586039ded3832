using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Représentation cartographique d'une donnée (point, tracé ou zone), créée depuis la géométrie
/// de son comportement "world" : {"type": "Point" | "LineString" | "Polygon", "coordinates": ...}
/// en coordonnées terrain (Lambert 93, mètres : [x, y] ou [x, y, altitude]).
/// Son objet 3D est créé par le module qui l'affiche (RefModule).
/// </summary>
public abstract class MapObject
{
    public DataNode Data { get; set; }

    public Style Style { get; private set; }

    public GameObject gameObject { get; set; }

    public AMapModule RefModule { get; set; }

    public static MapObject CreateMapObject(JSONNode pGeometry, DataNode pData, Style pStyle)
    {
        if (pGeometry == null)
        {
            return null;
        }

        JSONNode lCoords = pGeometry["coordinates"];
        MapObject lObj;
        switch (pGeometry["type"].Value)
        {
            case "Point":
                lObj = new Point(lCoords);
                break;
            case "LineString":
                lObj = new Track(lCoords);
                break;
            case "Polygon":
                lObj = new Zone(lCoords[0]);
                break;
            default:
                return null;
        }

        lObj.Data = pData;
        lObj.Style = pStyle;
        return lObj;
    }

    /// <summary>
    /// 0 : normal, 1 : sélectionné, 2 : simulé (même aspect que sélectionné)
    /// </summary>
    public void SetMode(int pMode)
    {
        if (RefModule == null)
        {
            return;
        }

        if (pMode == 0)
        {
            RefModule.Unselect(Data);
        }
        else
        {
            RefModule.Select(Data);
        }
    }

    /// <summary>
    /// Positions monde, posées sur le terrain, d'une liste de positions terrain [x, y (, altitude)]
    /// </summary>
    protected static List<Vector3> ToWorld(JSONNode pPositions)
    {
        GPSCoords[] lCoords = new GPSCoords[pPositions.Count];
        for (int i = 0; i < lCoords.Length; i++)
        {
            lCoords[i] = new GPSCoords(pPositions[i][0].AsFloat, pPositions[i][1].AsFloat);
        }

        BaseApplication lApp = BaseApplication.GetInstance();
        return new List<Vector3>(lApp.WorldMng.VerticalProjectPositionsOnTerrain(lApp.CoordSystem.GPSToWorld(lCoords)));
    }
}

public class Point : MapObject
{
    public Vector3 Position { get; private set; }

    public Point(JSONNode pCoords)
    {
        BaseApplication lApp = BaseApplication.GetInstance();
        Position = lApp.WorldMng.VerticalProjectPositionsOnTerrain(lApp.CoordSystem.GPSToWorld(new GPSCoords(pCoords[0].AsFloat, pCoords[1].AsFloat)));
    }
}

public class Track : MapObject
{
    /// <summary>
    /// Points du tracé (monde, sur le terrain)
    /// </summary>
    public List<Vector3> Points { get; private set; }

    /// <summary>
    /// Longueur en km
    /// </summary>
    public float Distance { get; private set; }

    /// <summary>
    /// Altitudes extrêmes en mètres (celles de la géométrie si elle en donne, sinon celles du terrain)
    /// </summary>
    public float minAltitude { get; private set; }
    public float maxAltitude { get; private set; }

    public bool Simulable
    {
        get { return Points.Count >= 2; }
    }

    public Track(JSONNode pCoords)
    {
        Points = ToWorld(pCoords);

        float[] lAltitudes = BaseApplication.GetInstance().WorldMng.GetTerrainAltitudeUnder(Points.ToArray());
        minAltitude = float.MaxValue;
        maxAltitude = float.MinValue;
        for (int i = 0; i < pCoords.Count; i++)
        {
            float lAltitude = pCoords[i].Count > 2 ? pCoords[i][2].AsFloat : lAltitudes[i];
            minAltitude = Mathf.Min(minAltitude, lAltitude);
            maxAltitude = Mathf.Max(maxAltitude, lAltitude);
            if (i > 0)
            {
                float lDx = pCoords[i][0].AsFloat - pCoords[i - 1][0].AsFloat;
                float lDy = pCoords[i][1].AsFloat - pCoords[i - 1][1].AsFloat;
                Distance += Mathf.Sqrt(lDx * lDx + lDy * lDy) / 1000f;
            }
        }
    }
}

public class Zone : MapObject
{
    /// <summary>
    /// Contour extérieur du polygone (monde, sur le terrain)
    /// </summary>
    public List<Vector3> Points { get; private set; }

    public Zone(JSONNode pRing)
    {
        Points = ToWorld(pRing);
    }
}

/// <summary>
/// Module affichant les objets cartographiques d'un type : un objet 3D enfant du module par objet,
/// avec un PritetroSelectable (et un BoxCollider pour les points et les tracés). Les objets sont cachés jusqu'à ce qu'on les montre.
/// </summary>
public abstract class MapObjectModule<T> : AMapModule where T : MapObject
{
    protected Style mStyle;
    protected readonly List<DataNode> mNodes = new List<DataNode>();

    // Un objet est visible tant qu'il est montré (par un menu) ou sélectionné
    private readonly HashSet<DataNode> mShown = new HashSet<DataNode>();
    private readonly HashSet<DataNode> mSelected = new HashSet<DataNode>();

    public override IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        mStyle = pStyle;
        foreach (DataNode lNode in DataManager.GetInstance().GetAllNodeByMapObjectType<T>().Values)
        {
            T lObj = (T)lNode.MapObject;
            GameObject lGo = CreateObject(lObj);
            lGo.name = lNode.Id;
            lGo.transform.SetParent(transform);
            lGo.AddComponent<PritetroSelectable>().mapObj = lObj;
            lObj.gameObject = lGo;
            lObj.RefModule = this;
            SetLook(lObj, false);
            lGo.SetActive(false);
            mNodes.Add(lNode);
        }
        OnSetup();
        yield return null;
    }

    /// <summary>
    /// Crée l'objet 3D (avec son BoxCollider pour un point ou un tracé) d'un objet cartographique
    /// </summary>
    protected abstract GameObject CreateObject(T pObj);

    /// <summary>
    /// Applique l'aspect normal ou sélectionné
    /// </summary>
    protected abstract void SetLook(T pObj, bool pSelected);

    protected virtual void OnSetup()
    {
    }

    /// <summary>
    /// Le style qui donne la clé : celui de l'objet s'il la donne, sinon celui du module
    /// </summary>
    protected Style StyleFor(T pObj, InfosEnum pKey)
    {
        return pObj.Style != null && pObj.Style.InfoExist(pKey) ? pObj.Style : mStyle;
    }

    /// <summary>
    /// Objet au centre des points, avec un BoxCollider qui les englobe
    /// </summary>
    protected static GameObject CreateBoxOver(List<Vector3> pPoints)
    {
        Vector3 lMin, lMax;
        GetMinMax(pPoints, out lMin, out lMax);
        GameObject lGo = new GameObject();
        lGo.transform.position = (lMin + lMax) * 0.5f;
        lGo.AddComponent<BoxCollider>().size = lMax - lMin;
        return lGo;
    }

    protected static void GetMinMax(List<Vector3> pPoints, out Vector3 pMin, out Vector3 pMax)
    {
        pMin = pPoints[0];
        pMax = pPoints[0];
        foreach (Vector3 lP in pPoints)
        {
            pMin = new Vector3(Mathf.Min(pMin.x, lP.x), Mathf.Min(pMin.y, lP.y), Mathf.Min(pMin.z, lP.z));
            pMax = new Vector3(Mathf.Max(pMax.x, lP.x), Mathf.Max(pMax.y, lP.y), Mathf.Max(pMax.z, lP.z));
        }
    }

    public override bool Show(DataNode pNode)
    {
        mShown.Add(pNode);
        return UpdateVisibility(pNode);
    }

    public override bool Hide(DataNode pNode)
    {
        mShown.Remove(pNode);
        return UpdateVisibility(pNode);
    }

    private bool UpdateVisibility(DataNode pNode)
    {
        T lObj = pNode.MapObject as T;
        if (lObj == null || lObj.gameObject == null)
        {
            return false;
        }

        lObj.gameObject.SetActive(mShown.Contains(pNode) || mSelected.Contains(pNode));
        return true;
    }

    public override bool ShowAll(List<DataNode> pAllNode = null)
    {
        foreach (DataNode lNode in pAllNode ?? mNodes)
        {
            Show(lNode);
        }
        return true;
    }

    public override bool HideAll(List<DataNode> pAllNode = null)
    {
        foreach (DataNode lNode in pAllNode ?? mNodes)
        {
            Hide(lNode);
        }
        return true;
    }

    public override bool HideAllExcept(List<DataNode> pAllNode)
    {
        foreach (DataNode lNode in mNodes)
        {
            if (!pAllNode.Contains(lNode))
            {
                Hide(lNode);
            }
        }
        return true;
    }

    /// <summary>
    /// Aspect sélectionné ; l'objet reste visible jusqu'à Unselect
    /// </summary>
    public override bool Select(DataNode pNode)
    {
        return SetSelected(pNode, true);
    }

    public override bool Unselect(DataNode pNode)
    {
        return SetSelected(pNode, false);
    }

    private bool SetSelected(DataNode pNode, bool pSelected)
    {
        T lObj = pNode.MapObject as T;
        if (lObj == null || lObj.gameObject == null)
        {
            return false;
        }

        if (pSelected)
        {
            mSelected.Add(pNode);
        }
        else
        {
            mSelected.Remove(pNode);
        }
        SetLook(lObj, pSelected);
        return UpdateVisibility(pNode);
    }

    /// <summary>
    /// 0 : active le module, 1 : le désactive
    /// </summary>
    public override bool SetMode(int pMode)
    {
        if (pMode == 0)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
        return true;
    }
}
