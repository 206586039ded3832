using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Parcours d'une trace selon la fraction de sa longueur.
/// </summary>
public class TrackUtils
{
    public List<Vector3> track;
    private float[] mLengths;                   ///< Longueur cumulée jusqu'à chaque point

    public float TotalLength { get; private set; }

    public TrackUtils(List<Vector3> pPoints)
    {
        track = pPoints;
        mLengths = new float[track.Count];
        for (int i = 1; i < track.Count; i++)
        {
            mLengths[i] = mLengths[i - 1] + Vector3.Distance(track[i - 1], track[i]);
        }
        TotalLength = mLengths[track.Count - 1];
    }

    /// <summary>
    /// Index du segment qui contient la fraction pFrac de la longueur.
    /// </summary>
    public int GetSeg(float pFrac)
    {
        int lIndex = Array.BinarySearch(mLengths, Mathf.Clamp01(pFrac) * TotalLength);
        if (lIndex < 0)
        {
            lIndex = ~lIndex - 1;
        }
        return Mathf.Clamp(lIndex, 0, track.Count - 2);
    }

    /// <summary>
    /// Position à la fraction pFrac de la longueur ; pForward = direction du segment.
    /// </summary>
    public Vector3 GetPosOnTrack(float pFrac, out Vector3 pForward)
    {
        int lSeg = GetSeg(pFrac);
        float lSegLength = mLengths[lSeg + 1] - mLengths[lSeg];
        pForward = (track[lSeg + 1] - track[lSeg]).normalized;
        float lLerp = lSegLength > 0f ? (Mathf.Clamp01(pFrac) * TotalLength - mLengths[lSeg]) / lSegLength : 0f;
        return Vector3.Lerp(track[lSeg], track[lSeg + 1], lLerp);
    }
}
