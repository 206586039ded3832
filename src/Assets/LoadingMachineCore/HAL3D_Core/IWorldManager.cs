using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The terrain: its streaming, its altitude queries and its raycasts.
/// </summary>
public interface IWorldManager
{
    QuadTree Qt { get; }

    void Setup(Style pStyle);
    bool IsReady();
    void Activate();
    void SetMode(int pMode);

    float[] GetTerrainAltitudeUnder(Vector3[] pos);
    Vector3 VerticalProjectPositionsOnTerrain(Vector3 pos);
    Vector3[] VerticalProjectPositionsOnTerrain(Vector3[] pos);

    bool RaycastOnTerrain(Ray pRay, out Vector3 collisionPoint);
    bool RaycastOnTerrain(Ray pRay, out Vector3 collisionPoint, out GameObject tile);

    void RegisterForActiveTilesNotification(INodeUpdateListener listener);
    List<string> GetActiveTiles();
    void RefreshZoneBuffer(int[] pHeaderBuffer, float[] pDataBuffer);

    void SetNoDataTile(Texture2D nodata = null);
    void SetTree();
}

/// <summary>
/// Terrain coordinates (Lambert 93 metres) to world positions.
/// </summary>
public interface ICoordinatesSystem
{
    float Scale { get; }

    Vector3 GPSToWorld(GPSCoords pGPSCoord);
    Vector3[] GPSToWorld(GPSCoords[] pGPSCoord);
}

/// <summary>
/// Told the names of the tiles shown each time they change.
/// </summary>
public interface INodeUpdateListener
{
    void UpdateActiveNodes(List<string> pNodes);
}
