// Stand-in for Unity's UI package (UnityEngine.UI): elements that hold what the scripts set and
// draw nothing. See README.md.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Text : Component
    {
        public string text { get; set; }
    }

    public class Slider : Component
    {
        public float value { get; set; }
    }
}
