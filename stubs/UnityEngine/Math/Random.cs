// Stand-in for the Unity engine, written for this game (AlneLin lunar base): UnityEngine.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
    }
}
