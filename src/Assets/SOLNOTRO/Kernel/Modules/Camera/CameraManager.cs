using System.Collections;
using UnityEngine;

public enum CamMode
{
    Basic,
    FollowTarget,
    RotateAround
}

/// <summary>
/// Porte la caméra de la carte 3D : position de départ, suivi d'une cible, rotation autour d'un point et animations.
/// </summary>
public class CameraManager : MonoBehaviour
{
    public Vector3 follow_Position;             ///< Position visée en mode FollowTarget
    public Vector3 follow_LookPosition;         ///< Point regardé en mode FollowTarget (centre de rotation sans cible)
    public float smoothFactor = 0.5f;           ///< Vitesse de rattrapage du suivi (par seconde)
    public bool alignmentCompleted = true;      ///< Faux pendant un déplacement animé

    private const float cRotateAroundSpeed = 10f;   ///< Degrés par seconde en mode RotateAround
    private const float cAnimationDuration = 2f;    ///< Durée des déplacements animés (s)
    private Camera mCamera;
    private Transform mTarget;
    private int mFollowSpeed = 1;
    private Coroutine mAnimation;

    public CamMode Mode { get; private set; }
    public Rect BaseRect { get; private set; }

    public Rect RectView
    {
        get { return mCamera.rect; }
        set { mCamera.rect = value; }
    }

    public void Setup(IWorldManager pWorld)
    {
        mCamera = gameObject.AddComponent<Camera>();
        mCamera.nearClipPlane = ConfigurationManager.GetNearPlane();
        mCamera.farClipPlane = ConfigurationManager.GetFarPlane();
        mCamera.enabled = false;
        BaseRect = mCamera.rect;
        transform.rotation = Quaternion.Euler(ConfigurationManager.GetInitialRotation());

        // On regarde la borne, à mi-chemin entre les altitudes min et max au-dessus du terrain
        ICoordinatesSystem lCoord = BaseApplication.GetInstance().CoordSystem;
        Vector3 lTab = pWorld.VerticalProjectPositionsOnTerrain(lCoord.GPSToWorld(ConfigurationManager.TabCoord));
        float lAlt = (ConfigurationManager.GetMinAltAboveTerrain() + ConfigurationManager.GetMaxAltAboveTerrain()) * 0.5f * lCoord.Scale;
        transform.position = lTab - transform.forward * (lAlt / Mathf.Max(-transform.forward.y, 0.1f));
        Mode = CamMode.Basic;
    }

    public void Activate()
    {
        mCamera.enabled = true;
    }

    public Camera GetCamera()
    {
        return mCamera;
    }

    public Vector3 GetPos()
    {
        return transform.position;
    }

    public Quaternion GetRot()
    {
        return transform.rotation;
    }

    public Ray ScreenPointToRay(Vector3 pPosition)
    {
        return mCamera.ScreenPointToRay(pPosition);
    }

    public Vector3 WorldToScreenPoint(Vector3 pPosition)
    {
        return mCamera.WorldToScreenPoint(pPosition);
    }

    public void SetCamMode(CamMode pMode, Transform pTarget)
    {
        Mode = pMode;
        mTarget = pTarget;
    }

    public void SetFollowSpeed(int pSpeed)
    {
        mFollowSpeed = pSpeed;
    }

    /// <summary>
    /// Va en pPos / pRot (aussitôt si pInstant, sinon en cAnimationDuration secondes), puis passe en mode pModeAfter.
    /// </summary>
    public void GoTo(Vector3 pPos, Quaternion pRot, bool pInstant, CamMode pModeAfter)
    {
        StartAnimation(pPos, pRot, pInstant ? 0f : cAnimationDuration, pModeAfter);
    }

    /// <summary>
    /// Se place derrière le début du parcours (follow_Position) en regardant la cible ; alignmentCompleted à la fin.
    /// </summary>
    public void AlignWithTrackBegining(Transform pTarget)
    {
        alignmentCompleted = false;
        mTarget = pTarget;
        StartAnimation(follow_Position, Quaternion.LookRotation(pTarget.position - follow_Position), cAnimationDuration, Mode);
    }

    public void AnimateRotAround(float pAngle, float pDuration)
    {
        StartCoroutine(RotAround(pAngle, pDuration));
    }

    /// <summary>
    /// Tourne le cap de la caméra autour de son axe vertical.
    /// </summary>
    public void RotateCamAround(float pAngle)
    {
        transform.Rotate(0f, pAngle, 0f, Space.World);
    }

    private void StartAnimation(Vector3 pPos, Quaternion pRot, float pDuration, CamMode pModeAfter)
    {
        if (mAnimation != null)
        {
            StopCoroutine(mAnimation);
        }
        mAnimation = StartCoroutine(Animate(pPos, pRot, pDuration, pModeAfter));
    }

    private IEnumerator Animate(Vector3 pPos, Quaternion pRot, float pDuration, CamMode pModeAfter)
    {
        Vector3 lStartPos = transform.position;
        Quaternion lStartRot = transform.rotation;
        float lTime = 0f;
        while (lTime < 1f)
        {
            yield return null;
            lTime = Mathf.Min(1f, lTime + Time.deltaTime / pDuration);
            float lLerp = Mathf.SmoothStep(0f, 1f, lTime);
            transform.position = Vector3.Lerp(lStartPos, pPos, lLerp);
            transform.rotation = Quaternion.Slerp(lStartRot, pRot, lLerp);
        }
        mAnimation = null;
        Mode = pModeAfter;
        alignmentCompleted = true;
    }

    private IEnumerator RotAround(float pAngle, float pDuration)
    {
        float lTime = 0f;
        while (lTime < pDuration)
        {
            yield return null;
            float lStep = Mathf.Min(Time.deltaTime, pDuration - lTime);
            lTime += lStep;
            RotateCamAround(pAngle * lStep / pDuration);
        }
    }

    void Update()
    {
        if (mAnimation != null)
        {
            return;
        }
        switch (Mode)
        {
            case CamMode.FollowTarget:
                float lLerp = Mathf.Clamp01(smoothFactor * mFollowSpeed * Time.deltaTime);
                transform.position = Vector3.Lerp(transform.position, follow_Position, lLerp);
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(follow_LookPosition - transform.position), lLerp);
                break;

            case CamMode.RotateAround:
                Vector3 lCenter = mTarget != null ? mTarget.position : follow_LookPosition;
                transform.RotateAround(lCenter, Vector3.up, cRotateAroundSpeed * Time.deltaTime);
                transform.LookAt(lCenter);
                break;
        }
    }
}
