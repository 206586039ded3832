using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lit la souris et le tactile : un appui relâché sans bouger (et hors des positions ignorées) est un clic sur la carte.
/// </summary>
public class TouchManager : MonoBehaviour
{
    private const float cMaxTapMove = 20f;      ///< Déplacement maximal (px) entre appui et relâchement pour un clic
    private CameraManager mCamera;
    private List<Vector2> mIgnoredPositions = new List<Vector2>();
    private bool mPressed;
    private Vector2 mPressPosition;

    public void Setup(CameraManager pCamera)
    {
        mCamera = pCamera;
        enabled = false;
    }

    public void Activate()
    {
        enabled = true;
    }

    /// <summary>
    /// Position consommée par l'interface (un glisser par exemple) pendant l'appui en cours : pas de clic à cet endroit.
    /// </summary>
    public void AddIgnoredPosition(Vector2 pPosition)
    {
        mIgnoredPositions.Add(pPosition);
    }

    void Update()
    {
        Vector2 lPosition;
        bool lDown, lUp;
        if (Input.touchCount > 0)
        {
            Touch lTouch = Input.GetTouch(0);
            lPosition = lTouch.position;
            lDown = lTouch.phase == TouchPhase.Began;
            lUp = lTouch.phase == TouchPhase.Ended;
        }
        else
        {
            lPosition = Input.mousePosition;
            lDown = Input.GetMouseButtonDown(0);
            lUp = Input.GetMouseButtonUp(0);
        }

        if (lDown)
        {
            mPressed = true;
            mPressPosition = lPosition;
        }
        if (lUp && mPressed)
        {
            mPressed = false;
            if (Vector2.Distance(lPosition, mPressPosition) < cMaxTapMove && !IsIgnored(lPosition))
            {
                BaseApplication.GetInstance().MenuMgr.OnTouchClick(lPosition);
            }
            mIgnoredPositions.Clear();
        }
    }

    private bool IsIgnored(Vector2 pPosition)
    {
        foreach (Vector2 lIgnored in mIgnoredPositions)
        {
            if (Vector2.Distance(lIgnored, pPosition) < cMaxTapMove)
            {
                return true;
            }
        }
        return false;
    }
}
