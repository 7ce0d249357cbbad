// Stand-in for the Unity engine, written for this game (AlneLin lunar base): Light, LightType, LightShadows; nothing is lit.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    /// <summary>
    /// Only None exists in this stub; Unity's LightShadows also has Hard and Soft.
    /// </summary>
    public enum LightShadows { None }

    public sealed class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private Color m_Color = Color.white;

        public LightType type { get => m_Type; set => m_Type = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = Mathf.Max(0f, value); }
        public Color color { get => m_Color; set => m_Color = value; }
    }
}
