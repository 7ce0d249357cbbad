// Stand-in for the Unity engine, written for this game (AlneLin lunar base): RectInt.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct RectInt : IEquatable<RectInt>
    {
        [SerializeField] private int m_XMin;
        [SerializeField] private int m_YMin;
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public RectInt(int xMin, int yMin, int width, int height) { m_XMin = xMin; m_YMin = yMin; m_Width = width; m_Height = height; }
        public RectInt(Vector2Int position, Vector2Int size) : this(position.x, position.y, size.x, size.y) { }

        public int xMin { get => Math.Min(m_XMin, m_XMin + m_Width); set { int oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; } }
        public int yMin { get => Math.Min(m_YMin, m_YMin + m_Height); set { int oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; } }
        public int xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
        public int yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }
        public Vector2Int position { get => new Vector2Int(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }

        public bool Contains(Vector2Int position)
            => position.x >= xMin && position.y >= yMin && position.x < xMax && position.y < yMax;

        public bool Overlaps(RectInt other)
            => other.xMin < xMax && other.xMax > xMin && other.yMin < yMax && other.yMax > yMin;

        public static bool operator ==(RectInt a, RectInt b) => a.Equals(b);
        public static bool operator !=(RectInt a, RectInt b) => !a.Equals(b);

        public bool Equals(RectInt other) => m_XMin == other.m_XMin && m_YMin == other.m_YMin && m_Width == other.m_Width && m_Height == other.m_Height;
    }
}
