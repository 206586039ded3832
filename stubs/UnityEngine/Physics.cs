// Part of the stand-in for the Unity engine (not Unity's code): box colliders and ray casts, layers,
// Camera projection, Canvas and CanvasGroup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider.transform; } }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only the layer names in this table are known. Unity reads names from the project's Tags
        /// and Layers settings, so user-defined layers resolve there but not here.
        /// </summary>
        static readonly string[] sNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain" };
        public static int GetMask(params string[] layerNames) { return layerNames.Sum(n => 1 << Array.IndexOf(sNames, n)); }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
        // Every enabled box collider of an active object in the mask, nearest first (the stand-in has no triggers).
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (BoxCollider c in Object.FindAll(typeof(BoxCollider)))
            {
                float d;
                if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && c.Hit(ray, out d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(d), distance = d });
            }
            // Unity's RaycastAll gives its hits in no guaranteed order; this stub sorts them.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        // Slab test in the object's local space (rotation and scale included); a ray starting inside does not hit.
        internal bool Hit(Ray ray, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center, d = transform.InverseTransformVector(ray.direction);
            float tmax = float.PositiveInfinity;
            distance = float.NegativeInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2;
                if (Math.Abs(d[i]) < 1e-12)
                {
                    if (Math.Abs(o[i]) > half) return false;
                    continue;
                }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                distance = Math.Max(distance, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            return distance >= 0 && distance <= tmax;
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000;
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// The viewport always scales with the screen. A Unity camera with a targetTexture uses the
        /// texture's size instead.
        /// </summary>
        Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        public float aspect { get { return pixelRect.width / pixelRect.height; } }
        // Half extents of the view at distance 1, in camera space.
        Vector2 Half()
        {
            // Perspective only: Unity cameras can also be orthographic, which this stub does not
            // model.
            float h = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = Half() * local.z;
            Rect p = pixelRect;
            return new Vector3(p.x + (local.x / half.x * 0.5f + 0.5f) * p.width, p.y + (local.y / half.y * 0.5f + 0.5f) * p.height, local.z);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect p = pixelRect;
            Vector2 half = Half();
            Vector3 local = new Vector3((2 * (position.x - p.x) / p.width - 1) * half.x, (2 * (position.y - p.y) / p.height - 1) * half.y, 1);
            Quaternion rot = transform.rotation;
            return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        float mScaleFactor = 1;
        public RenderMode renderMode;
        public int sortingOrder;

        // A root canvas on screen has its scale set to the scale factor (its rect is the screen divided by it).
        public float scaleFactor
        {
            get { return mScaleFactor; }
            set
            {
                mScaleFactor = value;
                if (isRootCanvas && renderMode != RenderMode.WorldSpace) transform.localScale = new Vector3(value, value, value);
            }
        }
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.mParent; t != null; t = t.mParent)
                    if (t.mGameObject.GetComponent(typeof(Canvas)) != null) return false;
                return true;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        /// <summary>
        /// Only blocksRaycasts exists here; Unity's CanvasGroup also has alpha, interactable and
        /// ignoreParentGroups.
        /// </summary>
        public bool blocksRaycasts = true;
    }
}
