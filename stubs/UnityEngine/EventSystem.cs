// Part of the stand-in for the Unity engine (not Unity's code): UnityEngine.EventSystems. The EventSystem
// raycasts the UI graphics itself and, each frame, turns Input's mouse and touches into pointer events.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        /// <summary>
        /// Unity exposes these as the public pointerPress, pointerDrag, pressPosition and dragging,
        /// but in this stub they are internal.
        /// </summary>
        internal GameObject mPress, mDrag;
        internal Vector2 mPressPosition;
        internal bool mDragging;
        public PointerEventData(EventSystem eventSystem) { }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        readonly Dictionary<int, PointerEventData> mPointers = new Dictionary<int, PointerEventData>();

        public static EventSystem current { get; private set; }
        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(Raycast(eventData.position));
        }

        // The UI graphics under the position, topmost first: higher canvas sorting order, then later in the hierarchy.
        static List<RaycastResult> Raycast(Vector2 p)
        {
            List<KeyValuePair<long, GameObject>> hits = new List<KeyValuePair<long, GameObject>>();
            foreach (Transform root in Registry.Roots.ToArray()) Walk(root, p, hits);
            hits.Sort((a, b) => b.Key.CompareTo(a.Key));
            return hits.ConvertAll(h => new RaycastResult { gameObject = h.Value });
        }

        // Depth first (the draw order); a CanvasGroup that does not block raycasts hides its subtree, a RectMask2D the
        // part of its subtree outside its rect.
        static void Walk(Transform t, Vector2 p, List<KeyValuePair<long, GameObject>> hits)
        {
            if (!t.gameObject.activeInHierarchy) return;
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && !group.blocksRaycasts) return;
            RectMask2D mask = t.GetComponent<RectMask2D>();
            if (mask != null && mask.enabled && !Contains((RectTransform)t, p)) return;
            // Neither raycastTarget nor a GraphicRaycaster on the canvas is checked here; Unity
            // only hits graphics with raycastTarget on, under a canvas that has a
            // GraphicRaycaster.
            Graphic g = t.GetComponent<Graphic>();
            Canvas canvas = g != null && g.enabled ? g.GetComponentInParent<Canvas>() : null;
            if (canvas != null && Contains(g.rectTransform, p))
                hits.Add(new KeyValuePair<long, GameObject>(((long)canvas.sortingOrder << 32) + hits.Count, t.gameObject));
            foreach (Transform c in t) Walk(c, p, hits);
        }

        static bool Contains(RectTransform rt, Vector2 p)
        {
            return rt.rect.Contains(rt.InverseTransformPoint(new Vector3(p.x, p.y, rt.position.z)));
        }

        // Touches when there are some, else the mouse (pointer -1).
        void Update()
        {
            if (current != this) return;
            List<int> seen = new List<int>();
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                seen.Add(t.fingerId);
                Process(t.fingerId, t.position, t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
            }
            foreach (int id in new List<int>(mPointers.Keys))
                if (id >= 0 && !seen.Contains(id)) Process(id, mPointers[id].position, false);
            if (seen.Count == 0) Process(-1, Input.mousePosition, Input.GetMouseButton(0));
        }

        // A pointer is known while it is down.
        void Process(int id, Vector2 pos, bool held)
        {
            PointerEventData d;
            if (!mPointers.TryGetValue(id, out d))
            {
                if (held) Press(mPointers[id] = new PointerEventData(this) { pointerId = id, position = pos });
                return;
            }
            d.delta = pos - d.position;
            d.position = pos;
            if (held) Drag(d);
            else
            {
                mPointers.Remove(id);
                Release(d);
            }
        }

        static GameObject Over(Vector2 p)
        {
            List<RaycastResult> hits = Raycast(p);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        static void Press(PointerEventData d)
        {
            GameObject over = Over(d.position);
            d.mPressPosition = d.position;
            d.mPress = Handle<IPointerDownHandler>(over, h => h.OnPointerDown(d)) ?? Handle<IPointerClickHandler>(over);
            d.mDrag = Handle<IDragHandler>(over);
        }

        // Dragging starts past Unity's 10 pixel threshold; a pressed object that does not drag gets its pointer up then.
        static void Drag(PointerEventData d)
        {
            if (d.mDrag == null || d.delta == Vector2.zero) return;
            if (!d.mDragging && (d.position - d.mPressPosition).sqrMagnitude >= 100)
            {
                d.mDragging = true;
                Handle<IBeginDragHandler>(d.mDrag, h => h.OnBeginDrag(d), false);
                if (d.mPress != d.mDrag)
                {
                    Handle<IPointerUpHandler>(d.mPress, h => h.OnPointerUp(d), false);
                    d.mPress = null;
                }
            }
            if (d.mDragging) Handle<IDragHandler>(d.mDrag, h => h.OnDrag(d), false);
        }

        static void Release(PointerEventData d)
        {
            Handle<IPointerUpHandler>(d.mPress, h => h.OnPointerUp(d), false);
            if (d.mPress != null && d.mPress == Handle<IPointerClickHandler>(Over(d.position))) Handle<IPointerClickHandler>(d.mPress, h => h.OnPointerClick(d), false);
            if (d.mDragging) Handle<IEndDragHandler>(d.mDrag, h => h.OnEndDrag(d), false);
        }

        // The first object from go (then its parents when up) with active T handlers; call, when given, goes to each of them.
        static GameObject Handle<T>(GameObject go, Action<T> call = null, bool up = true) where T : class
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = up ? t.parent : null)
            {
                List<T> handlers = new List<T>();
                foreach (Component c in t.GetComponents<Component>())
                    if (c is T && (c as Behaviour)?.isActiveAndEnabled == true) handlers.Add(c as T);
                if (handlers.Count == 0) continue;
                if (call != null) handlers.ForEach(call);
                return t.gameObject;
            }
            return null;
        }
    }
}
