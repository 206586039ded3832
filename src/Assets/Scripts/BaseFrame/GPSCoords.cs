using UnityEngine;

/// <summary>
/// Terrain coordinates: longitude is X (east), latitude is Y (north), in the terrain's projection (Lambert 93 metres).
/// </summary>
public struct GPSCoords
{
    public float longitude;
    public float latitude;
    public float altitude;

    public GPSCoords(float pLongitude, float pLatitude)
    {
        longitude = pLongitude;
        latitude = pLatitude;
        altitude = 0f;
    }

    public GPSCoords(float pLongitude, float pAltitude, float pLatitude)
    {
        longitude = pLongitude;
        latitude = pLatitude;
        altitude = pAltitude;
    }

    public Vector2 ToVector2()
    {
        return new Vector2(longitude, latitude);
    }
}
