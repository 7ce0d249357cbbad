/*
 * The menu button sends the player back to the menu through the scene portal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public sealed class SandboxMenuView : MonoBehaviour
    {
        [SerializeField] private Button menu;
        [SerializeField] private ScenePortal portal;

        private void Awake()
        {
            menu.onClick.AddListener(portal.Menu);
        }
    }
}
