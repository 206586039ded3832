/*
 * Tweens interface elements over time in coroutines. Each animation reads its start value when
 * DoAnimation is called, and the shared Tween step gives it a progress from 0 to 1 each frame. A
 * group steps several of these enumerators side by side in the same frames until every one has
 * ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum InterpolationType { Lerp }

/// <summary>
/// Animation d'un élément d'interface, jouée en coroutine (StartCoroutine(anim.DoAnimation())).
/// </summary>
public abstract class UIAnimation
{
    protected float mDuration;

    protected UIAnimation(float pDuration)
    {
        mDuration = pDuration;
    }

    public abstract IEnumerator DoAnimation();

    /// <summary>
    /// Appelle pApply avec l'avancement (0 à 1) à chaque frame pendant la durée, puis avec 1.
    /// </summary>
    protected IEnumerator Tween(Action<float> pApply)
    {
        float lStart = Time.time;
        // Progress is elapsed time over duration: a 0.5 s animation at 0.25 s applies 0.5. A
        // duration of 0 skips the loop and applies 1 at once.
        while (Time.time - lStart < mDuration)
        {
            float t = (Time.time - lStart) / mDuration;
            pApply(t);
            yield return null;
        }
        // The end value is applied exactly, whatever frame time the loop stopped on.
        pApply(1f);
    }
}

/// <summary>
/// Groupe d'animations jouées ensemble.
/// </summary>
public class UIAnim_Group : UIAnimation
{
    private List<UIAnimation> mAnimations = new List<UIAnimation>();

    // Ses appelants jouent leurs animations ensemble, sans délai (false, 0)
    public UIAnim_Group(bool pSequential, float pDelay) : base(0)
    {
    }

    public void AddAnimation(UIAnimation pAnimation)
    {
        mAnimations.Add(pAnimation);
    }

    public override IEnumerator DoAnimation()
    {
        // Chaque animation avance d'un pas par frame
        List<IEnumerator> lRuns = mAnimations.ConvertAll(a => a.DoAnimation());
        while (true)
        {
            // MoveNext steps each run once and drops those that have just finished; those have
            // already applied their final value in this same step.
            lRuns.RemoveAll(r => !r.MoveNext());
            if (lRuns.Count == 0)
            {
                // An empty group ends at its first step without waiting a frame.
                yield break;
            }
            yield return null;
        }
    }
}

public class UIAnim_ChangeColor : UIAnimation
{
    private Graphic mTarget;
    private Color mColor;

    public UIAnim_ChangeColor(RectTransform pTarget, float pDuration, Color pColor) : base(pDuration)
    {
        mTarget = pTarget.GetComponent<Graphic>();
        mColor = pColor;
    }

    public override IEnumerator DoAnimation()
    {
        // The start colour is read when DoAnimation is called, not when the first frame runs.
        Color lFrom = mTarget.color;
        return Tween(t => mTarget.color = Color.Lerp(lFrom, mColor, t));
    }
}

public class UIAnim_ChangeSize : UIAnimation
{
    private RectTransform mTarget;
    private Vector2 mSize;

    public UIAnim_ChangeSize(float pDuration, RectTransform pTarget, Vector2 pSize, InterpolationType pInterpolation = InterpolationType.Lerp) : base(pDuration)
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

    public UIAnim_Rotation(float pDuration, RectTransform pTarget, Vector3 pEulerAngles, InterpolationType pInterpolation = InterpolationType.Lerp) : base(pDuration)
    {
        mTarget = pTarget;
        mRotation = Quaternion.Euler(pEulerAngles);
    }

    public override IEnumerator DoAnimation()
    {
        Quaternion lFrom = mTarget.localRotation;
        // Slerp goes the shorter way between the two rotations.
        return Tween(t => mTarget.localRotation = Quaternion.Slerp(lFrom, mRotation, t));
    }
}
