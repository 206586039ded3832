using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum InterpolationType { Lerp, SmoothStep }

/// <summary>
/// Animation d'un élément d'interface, jouée en coroutine (StartCoroutine(anim.DoAnimation())).
/// </summary>
public abstract class UIAnimation
{
    protected float mDuration;
    protected InterpolationType mInterpolation;

    protected UIAnimation(float pDuration, InterpolationType pInterpolation)
    {
        mDuration = pDuration;
        mInterpolation = pInterpolation;
    }

    public abstract IEnumerator DoAnimation();

    /// <summary>
    /// Appelle pApply avec l'avancement (0 à 1) à chaque frame pendant la durée, puis avec 1.
    /// </summary>
    protected IEnumerator Tween(Action<float> pApply)
    {
        float lStart = Time.time;
        while (Time.time - lStart < mDuration)
        {
            float t = (Time.time - lStart) / mDuration;
            pApply(mInterpolation == InterpolationType.SmoothStep ? Mathf.SmoothStep(0, 1, t) : t);
            yield return null;
        }
        pApply(1f);
    }
}

/// <summary>
/// Groupe d'animations jouées l'une après l'autre ou ensemble, après un délai.
/// </summary>
public class UIAnim_Group : UIAnimation
{
    private bool mSequential;
    private float mDelay;
    private List<UIAnimation> mAnimations = new List<UIAnimation>();

    public UIAnim_Group(bool pSequential, float pDelay) : base(0, InterpolationType.Lerp)
    {
        mSequential = pSequential;
        mDelay = pDelay;
    }

    public void AddAnimation(UIAnimation pAnimation)
    {
        mAnimations.Add(pAnimation);
    }

    public override IEnumerator DoAnimation()
    {
        if (mDelay > 0)
        {
            yield return new WaitForSeconds(mDelay);
        }
        if (mSequential)
        {
            foreach (UIAnimation lAnimation in mAnimations)
            {
                IEnumerator lRun = lAnimation.DoAnimation();
                while (lRun.MoveNext())
                {
                    yield return lRun.Current;
                }
            }
        }
        else
        {
            // Chaque animation avance d'un pas par frame
            List<IEnumerator> lRuns = mAnimations.ConvertAll(a => a.DoAnimation());
            while (true)
            {
                lRuns.RemoveAll(r => !r.MoveNext());
                if (lRuns.Count == 0)
                {
                    yield break;
                }
                yield return null;
            }
        }
    }
}

public class UIAnim_ChangeColor : UIAnimation
{
    private Graphic mTarget;
    private Color mColor;

    public UIAnim_ChangeColor(RectTransform pTarget, float pDuration, Color pColor, InterpolationType pInterpolation = InterpolationType.Lerp) : base(pDuration, pInterpolation)
    {
        mTarget = pTarget.GetComponent<Graphic>();
        mColor = pColor;
    }

    public override IEnumerator DoAnimation()
    {
        Color lFrom = mTarget.color;
        return Tween(t => mTarget.color = Color.Lerp(lFrom, mColor, t));
    }
}

public class UIAnim_ChangeSize : UIAnimation
{
    private RectTransform mTarget;
    private Vector2 mSize;

    public UIAnim_ChangeSize(float pDuration, RectTransform pTarget, Vector2 pSize, InterpolationType pInterpolation = InterpolationType.Lerp) : base(pDuration, pInterpolation)
    {
        mTarget = pTarget;
        mSize = pSize;
    }

    public override IEnumerator DoAnimation()
    {
        Vector2 lFrom = mTarget.sizeDelta;
        return Tween(t => mTarget.sizeDelta = Vector2.Lerp(lFrom, mSize, t));
    }
}

public class UIAnim_Rotation : UIAnimation
{
    private RectTransform mTarget;
    private Quaternion mRotation;

    public UIAnim_Rotation(float pDuration, RectTransform pTarget, Vector3 pEulerAngles, InterpolationType pInterpolation = InterpolationType.Lerp) : base(pDuration, pInterpolation)
    {
        mTarget = pTarget;
        mRotation = Quaternion.Euler(pEulerAngles);
    }

    public override IEnumerator DoAnimation()
    {
        Quaternion lFrom = mTarget.localRotation;
        return Tween(t => mTarget.localRotation = Quaternion.Slerp(lFrom, mRotation, t));
    }
}
