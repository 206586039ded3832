// Part of the stand-in for the Unity engine (not Unity's code): UnityEngine.UI. Graphics keep their values
// (nothing is drawn); buttons and sliders answer the EventSystem's pointer events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }
        public void SetAllDirty() { }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData) { if (interactable) onClick.Invoke(); }
    }

    // Left to right from 0 to 1: the pointer's position across the slider's rect gives the value.
    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        float mValue;
        public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
        public void OnPointerDown(PointerEventData eventData) { OnDrag(eventData); }
        public void OnDrag(PointerEventData eventData)
        {
            if (!interactable) return;
            RectTransform rt = (RectTransform)transform;
            Vector3 l = rt.InverseTransformPoint(new Vector3(eventData.position.x, eventData.position.y, rt.position.z));
            value = (l.x - rt.rect.xMin) / rt.rect.width;
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
    }

    // Clips its children to its rect: the EventSystem's raycast skips them outside it.
    public class RectMask2D : MonoBehaviour { }

    // The canvas keeps a scale factor of 1 (Unity's default constant pixel size).
    public class CanvasScaler : MonoBehaviour { }

    // The EventSystem raycasts the UI graphics itself.
    public class GraphicRaycaster : MonoBehaviour { }
}
