using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Zones : un objet par zone, et les tampons que le terrain dessine :
/// - segments : les bords de chaque zone, 4 floats chacun (x1, z1, x2, z2, monde) ;
/// - en-têtes : pour chaque tuile affichée, ses zones à suivre, 4 ints chacune
///   (1er segment de la zone, nombre de segments, 1 si sélectionnée sinon 0, 0).
/// </summary>
public class ZoneModule : MapObjectModule<Zone>, INodeUpdateListener
{
    private readonly List<Zone> mZones = new List<Zone>();
    private readonly List<int> mFirstSegments = new List<int>();
    private readonly List<Vector4> mLimits = new List<Vector4>();         // xMin, xMax, zMin, zMax
    private readonly HashSet<Zone> mSelected = new HashSet<Zone>();
    private float[] mSegments;

    private List<string> mActiveTiles = new List<string>();
    private readonly Dictionary<string, List<int>> mZonesByTile = new Dictionary<string, List<int>>();
    private readonly Dictionary<string, int> mHeaderOffsetByTile = new Dictionary<string, int>();

    /// <summary>
    /// Sans collider : un toucher choisit la zone par son polygone (MenuManager.ZoneSelection), pas par sa boîte
    /// </summary>
    protected override GameObject CreateObject(Zone pZone)
    {
        Vector3 lMin, lMax;
        GetMinMax(pZone.Points, out lMin, out lMax);
        GameObject lGo = new GameObject();
        lGo.transform.position = (lMin + lMax) * 0.5f;
        return lGo;
    }

    protected override void SetLook(Zone pZone, bool pSelected)
    {
        if (pSelected ? mSelected.Add(pZone) : mSelected.Remove(pZone))
        {
            UpdateActiveNodes(mActiveTiles);
        }
    }

    protected override void OnSetup()
    {
        List<float> lSegments = new List<float>();
        foreach (DataNode lNode in mNodes)
        {
            Zone lZone = (Zone)lNode.MapObject;
            List<Vector3> lPoints = lZone.Points;
            mZones.Add(lZone);
            mFirstSegments.Add(lSegments.Count / 4);
            for (int i = 0; i < lPoints.Count; i++)
            {
                Vector3 lNext = lPoints[(i + 1) % lPoints.Count];
                lSegments.AddRange(new float[] { lPoints[i].x, lPoints[i].z, lNext.x, lNext.z });
            }

            Vector3 lMin, lMax;
            GetMinMax(lPoints, out lMin, out lMax);
            mLimits.Add(new Vector4(lMin.x, lMax.x, lMin.z, lMax.z));
        }
        mSegments = lSegments.ToArray();

        IWorldManager lWorld = BaseApplication.GetInstance().WorldMng;
        lWorld.RegisterForActiveTilesNotification(this);
        UpdateActiveNodes(lWorld.GetActiveTiles());
    }

    /// <summary>
    /// Tuiles affichées : liste les zones qui touchent chacune et envoie les tampons au terrain
    /// </summary>
    public void UpdateActiveNodes(List<string> pNodes)
    {
        mActiveTiles = pNodes;
        mZonesByTile.Clear();
        mHeaderOffsetByTile.Clear();
        List<int> lHeaders = new List<int>();
        QuadTree lQt = BaseApplication.GetInstance().WorldMng.Qt;
        foreach (string lTile in pNodes)
        {
            Bounds lBounds = lQt.GetAABB(lTile);
            List<int> lZones = new List<int>();
            for (int i = 0; i < mZones.Count; i++)
            {
                Vector4 lLimits = mLimits[i];
                if (lLimits.x <= lBounds.center.x + lBounds.extents.x && lLimits.y >= lBounds.center.x - lBounds.extents.x
                    && lLimits.z <= lBounds.center.z + lBounds.extents.z && lLimits.w >= lBounds.center.z - lBounds.extents.z)
                {
                    lZones.Add(i);
                }
            }

            mZonesByTile[lTile] = lZones;
            mHeaderOffsetByTile[lTile] = lHeaders.Count / 4;
            foreach (int i in lZones)
            {
                lHeaders.AddRange(new int[] { mFirstSegments[i], mZones[i].Points.Count, mSelected.Contains(mZones[i]) ? 1 : 0, 0 });
            }
        }

        BaseApplication.GetInstance().WorldMng.RefreshZoneBuffer(lHeaders.ToArray(), mSegments);
    }

    public int GetNbOfZonesToReadInHeader(string pTileName)
    {
        List<int> lZones;
        return mZonesByTile.TryGetValue(pTileName, out lZones) ? lZones.Count : 0;
    }

    public int GetOffsetOf1stZoneInHeader(string pTileName)
    {
        int lOffset;
        return mHeaderOffsetByTile.TryGetValue(pTileName, out lOffset) ? lOffset : 0;
    }

    /// <summary>
    /// Les zones dont le polygone contient le point (nombre impair de bords croisés par la demi-droite vers +x),
    /// parmi celles de la tuile si elle est connue
    /// </summary>
    public DataNode[] GetHorizontallyNearestZoneFromWorldPoint(Vector3 pPoint, string pTileName)
    {
        List<int> lZones;
        if (!mZonesByTile.TryGetValue(pTileName, out lZones))
        {
            lZones = Enumerable.Range(0, mZones.Count).ToList();
        }

        List<DataNode> lResult = new List<DataNode>();
        foreach (int i in lZones)
        {
            List<Vector3> lPoints = mZones[i].Points;
            int lCrossings = 0;
            for (int k = 0; k < lPoints.Count; k++)
            {
                if (Geometry.HorizRightIntersects(pPoint, lPoints[k], lPoints[(k + 1) % lPoints.Count]))
                {
                    lCrossings++;
                }
            }

            if (lCrossings % 2 == 1)
            {
                lResult.Add(mZones[i].Data);
            }
        }
        return lResult.ToArray();
    }
}
