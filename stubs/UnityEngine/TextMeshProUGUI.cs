// A stand-in for the Unity engine's TextMeshPro, written for this project: a UI text component.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text { get; set; }
    }
}
