// Plain stand-in for the Unity engine's UI image: only its colour, nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }
}
