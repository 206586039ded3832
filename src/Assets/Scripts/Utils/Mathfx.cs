/*
 * Finds the point of a polyline closest to a given point by projecting that point onto each
 * segment in turn and keeping the nearest projection.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Mathfx
{
    /// <summary>
    /// Point le plus proche de pPoint sur les segments de la polyligne, et sa distance
    /// </summary>
    public static Vector3 GetNearestPoint(Vector3 pPoint, List<Vector3> pPolyline, out float pDistance)
    {
        Vector3 lNearest = pPoint;
        // With an empty polyline the loop never runs, so the result is pPoint itself and pDistance
        // stays float.MaxValue.
        pDistance = float.MaxValue;
        for (int i = 0; i < pPolyline.Count; i++)
        {
            Vector3 lA = pPolyline[i];
            // The last point is paired with itself, so its segment has zero length and a one-point
            // polyline still yields that point.
            Vector3 lAB = (i + 1 < pPolyline.Count ? pPolyline[i + 1] : lA) - lA;
            float lSqrLength = Vector3.Dot(lAB, lAB);
            // Projection parameter clamped to [0, 1]: with A=(0,0,0), B=(2,0,0) and P=(3,1,0), t =
            // 6/4 = 1.5, clamped to 1, giving B.
            float lT = lSqrLength > 0f ? Mathf.Min(Mathf.Max(Vector3.Dot(pPoint - lA, lAB) / lSqrLength, 0f), 1f) : 0f;
            Vector3 lCandidate = lA + lAB * lT;
            float lDistance = Vector3.Distance(pPoint, lCandidate);
            if (lDistance < pDistance)
            {
                pDistance = lDistance;
                lNearest = lCandidate;
            }
        }
        return lNearest;
    }
}
