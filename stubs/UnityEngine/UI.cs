// Stand-in for Unity's UI: Canvas, the UnityEngine.UI parts and TextMeshPro's text. Nothing is drawn;
// a text keeps its string, colour and size for the start program to print.
using System.Globalization;
using UnityEngine;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { MidlineLeft }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public bool enableWordWrapping { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }

        public void SetText(string format, float arg0)
            => text = format.Replace("{0}", arg0.ToString(CultureInfo.InvariantCulture));
    }
}
