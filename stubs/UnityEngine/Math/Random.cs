// Stand-in for the Unity engine, written for this game (AlneLin lunar base): UnityEngine.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) { generator = new System.Random(seed); }

        public static float value => (float)generator.NextDouble();

        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
