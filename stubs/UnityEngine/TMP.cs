// Part of the stand-in for the Unity engine (not Unity's code): TextMesh Pro's UI text (namespace TMPro),
// keeping what is set on it.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        /// <summary>
        /// Only stored here; TextMesh Pro also marks its mesh for rebuilding.
        /// </summary>
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
