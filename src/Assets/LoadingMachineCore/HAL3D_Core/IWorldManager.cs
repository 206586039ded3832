using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The terrain: its streaming, its altitude queries and its raycasts.
/// </summary>
public interface IWorldManager
{
    QuadTree Qt { get; set; }
    float noAltitudeValue { get; }

    void Setup(Style pStyle);
    bool IsReady();
    void Activate();
    void Deactivate();
    void SetMode(int pMode);
    void ForceUpdateTile();

    float GetAltitudeFromGround(Vector3 pos);
    float[] GetAltitudeFromGround(Vector3[] pos);
    float GetTerrainAltitudeUnder(Vector3 pos);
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
    bool HasForest();
    void SetLimits(TerrainBoundaries? tBounds);
}

/// <summary>
/// Terrain coordinates (Lambert 93 metres) to world positions and back.
/// </summary>
public interface ICoordinatesSystem
{
    float Scale { get; }
    Vector2 Offset { get; set; }

    Vector3 GPSToWorld(GPSCoords pGPSCoord);
    Vector3[] GPSToWorld(GPSCoords[] pGPSCoord);
    GPSCoords WorldToGPS(Vector3 worldPosition);
    GPSCoords[] WorldToGPS(Vector3[] worldPositions);
}

/// <summary>
/// Told the names of the tiles shown each time they change.
/// </summary>
public interface INodeUpdateListener
{
    void UpdateActiveNodes(List<string> pNodes);
}
