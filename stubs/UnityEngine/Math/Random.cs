// Stand-in for the Unity engine, written for this game (AlneLin lunar base): UnityEngine.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static float value => (float)generator.NextDouble();

        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
    }
}
