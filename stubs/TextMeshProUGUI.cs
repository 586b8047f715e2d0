// A plain stand-in for the game engine's text component.
namespace TMPro;

public class TextMeshProUGUI : UnityEngine.Component
{
    public string text { get; set; }
}
