// Stands in for Unity's engine: the UI Image and Text, with the rectangle size that src/ reads.
namespace UnityEngine
{
    public class RectTransform
    {
        public Vector2 sizeDelta;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        RectTransform rect;
        public Color color = Color.white;
        public RectTransform rectTransform => rect ??= new RectTransform();
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}
