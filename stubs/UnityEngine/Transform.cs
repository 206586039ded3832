// Part of the stand-in for the Unity engine (not Unity's code): Transform and RectTransform,
// the hierarchy and the values computed from it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NoClone] internal Transform mParent;
        [NoClone] internal readonly List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPosition;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
        internal virtual Vector3 GetLocalPosition() { return mLocalPosition; }
        internal virtual void SetLocalPosition(Vector3 p) { mLocalPosition = p; }
        public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = Quaternion.Normalize(value); } }
        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }
        public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Scales are multiplied axis by axis and rotations are ignored. Unity derives lossyScale
        /// from the world matrix, so the two differ once a rotated child sits under an unevenly
        /// scaled parent. For example, a parent scaled (2,1,1) with a child turned 90° about z
        /// gives (2,1,1) here but about (1,2,1) in Unity.
        /// </summary>
        public Vector3 lossyScale { get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        // a / b per axis, 0 where b is 0.
        internal static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z); }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = mLocalRotation * Vector3.Scale(mLocalScale, p) + localPosition;
            return mParent == null ? v : mParent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            return Div(Quaternion.Inverse(mLocalRotation) * ((mParent == null ? p : mParent.InverseTransformPoint(p)) - localPosition), mLocalScale);
        }
        /// <summary>
        /// Internal here; Unity's InverseTransformVector is public.
        /// </summary>
        internal Vector3 InverseTransformVector(Vector3 v)
        {
            return Div(Quaternion.Inverse(mLocalRotation) * (mParent == null ? v : mParent.InverseTransformVector(v)), mLocalScale);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
            else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir);
        }

        // Hierarchy
        public Transform parent { get { return mParent; } }
        public int childCount { get { return mChildren.Count; } }
        public Transform GetChild(int index) { return mChildren[index]; }
        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
        // A descendant by path "a/b/c".
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
                if (cur != null && part.Length > 0) cur = cur.mChildren.Find(c => c.name == part);
            return cur;
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == mParent) return;
            bool wasActive = mGameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Siblings().Remove(this);
            mParent = p;
            Siblings().Add(this);
            if (worldPositionStays)
            {
                mLocalScale = p == null ? scale : Div(scale, p.lossyScale);
                rotation = rot;
                position = pos;
            }
            if (wasActive != mGameObject.activeInHierarchy) PlayerLoop.HierarchyActivationChanged(mGameObject);
        }

        // The list that holds this transform: its parent's children, or the scene's roots.
        internal List<Transform> Siblings() { return mParent != null ? mParent.mChildren : mGameObject.mInScene ? Registry.Roots : new List<Transform>(); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        /// <summary>
        /// Private here; Unity's SetSiblingIndex is public.
        /// </summary>
        void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings();
            s.Remove(this);
            s.Insert(Math.Min(index, s.Count), this);
        }

        // Stand-in: turns the plain Transform of an object into a RectTransform (AddComponent<RectTransform>).
        internal static RectTransform MakeRect(GameObject go)
        {
            Transform old = go.mTransform;
            if (old is RectTransform) return (RectTransform)old;
            RectTransform r = new RectTransform { mGameObject = go, mLocalRotation = old.mLocalRotation, mLocalScale = old.mLocalScale, mParent = old.mParent };
            List<Transform> s = old.Siblings();
            int i = s.IndexOf(old);
            if (i >= 0) s[i] = r;
            foreach (Transform c in old.mChildren) c.mParent = r;
            r.mChildren.AddRange(old.mChildren);
            go.mComponents[go.mComponents.IndexOf(old)] = r;
            go.mTransform = r;
            old.mDestroyed = true;
            r.SetLocalPosition(old.mLocalPosition);
            return r;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 mAnchorMin = new Vector2(0.5f, 0.5f), mAnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 mAnchoredPosition, mSizeDelta = new Vector2(100, 100), mPivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return Driven() ? Vector2.zero : mAnchorMin; } set { mAnchorMin = value; } }
        public Vector2 anchorMax { get { return Driven() ? Vector2.zero : mAnchorMax; } set { mAnchorMax = value; } }
        public Vector2 pivot { get { return mPivot; } set { mPivot = value; } }
        public Vector2 anchoredPosition { get { return mAnchoredPosition; } set { mAnchoredPosition = value; } }
        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(mAnchoredPosition.x, mAnchoredPosition.y, mLocalPosition.z); }
            set { mAnchoredPosition = value; mLocalPosition.z = value.z; }
        }
        public Vector2 sizeDelta { get { return Driven() ? ScreenSize() : mSizeDelta; } set { mSizeDelta = value; } }
        public Vector2 offsetMin
        {
            get { return mAnchoredPosition - Vector2.Scale(mSizeDelta, mPivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                mSizeDelta -= offset;
                mAnchoredPosition += Vector2.Scale(offset, Vector2.one - mPivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return mAnchoredPosition + Vector2.Scale(mSizeDelta, Vector2.one - mPivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                mSizeDelta += offset;
                mAnchoredPosition += Vector2.Scale(offset, mPivot);
            }
        }
        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-mPivot.x * size.x, -mPivot.y * size.y, size.x, size.y);
            }
        }

        // A root canvas not in world space covers the screen: its rect is the screen, its centre at the screen's centre.
        bool Driven()
        {
            Canvas c = mGameObject.GetComponent<Canvas>();
            return c != null && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas;
        }
        Vector2 ScreenSize() { return new Vector2(Screen.width, Screen.height) / mGameObject.GetComponent<Canvas>().scaleFactor; }

        Rect ParentRect() { return (mParent as RectTransform)?.rect ?? new Rect(); }
        Vector2 Size()
        {
            if (Driven()) return ScreenSize();
            Rect pr = ParentRect();
            return new Vector2(pr.width * (mAnchorMax.x - mAnchorMin.x) + mSizeDelta.x, pr.height * (mAnchorMax.y - mAnchorMin.y) + mSizeDelta.y);
        }
        // The point of the parent's rect from which anchoredPosition counts.
        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            return new Vector2(pr.x + pr.width * (mAnchorMin.x + (mAnchorMax.x - mAnchorMin.x) * mPivot.x), pr.y + pr.height * (mAnchorMin.y + (mAnchorMax.y - mAnchorMin.y) * mPivot.y));
        }
        internal override Vector3 GetLocalPosition()
        {
            // Here every screen-space canvas is centred on the screen and sized from Screen. In
            // Unity, a ScreenSpaceCamera canvas with a camera set sits at the camera's plane
            // distance and takes that camera's pixel size.
            if (Driven()) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            Vector2 r = AnchorReference() + mAnchoredPosition;
            return new Vector3(r.x, r.y, mLocalPosition.z);
        }
        internal override void SetLocalPosition(Vector3 p)
        {
            mAnchoredPosition = (Vector2)p - AnchorReference();
            mLocalPosition = p;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect();
            if (axis == Axis.Horizontal) mSizeDelta.x = size - pr.width * (mAnchorMax.x - mAnchorMin.x);
            else mSizeDelta.y = size - pr.height * (mAnchorMax.y - mAnchorMin.y);
        }
    }
}
