// Stand-in for the Unity engine, written for this game (AlneLin lunar base): placeholder types the game names (input module, style sheet).
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.UIBehaviour { }
}

namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject { }
}
