namespace LunarHost.Tests
{
    /// <summary>Typed command scripts that play the Normal campaign in the host's LunarPhaseOne scene.</summary>
    public static class CampaignPlay
    {
        /// <summary>Skips the landing story that opens a new campaign.</summary>
        public static readonly string[] Landing = { "wait 1", "key escape", "wait 0.5" };

        /// <summary>Drill on the deposit, processor beside it, linked; blocks to storage, second processor, samples to the ship.</summary>
        public static readonly string[] PhaseOne =
        {
            "click drill", "aim -10 0 -6", "left", "wait 6",
            "click processor", "aim -4 0 -8", "left", "wait 6",
            "aim -10 2 -6", "left", "click link", "aim -4 2 -8", "left", "wait 12", "key escape", "wait 1",
            "aim -4 2 -8", "left", "click recipe", "click link", "aim 0 2 0", "left", "wait 12",
            "click processor", "aim -4 0 -14", "left", "wait 8",
            "aim -4 2 -8", "left", "click recipe", "click link", "aim ship", "left", "wait 40"
        };

        /// <summary>A sunny solar panel, the ice drill, relay and electrolyzer, linked through to the ship.</summary>
        public static readonly string[] PhaseTwo =
        {
            "click solar", "aim 8 0 -12", "left", "wait 8",
            "click iceDrill", "aim -10 0 38", "left", "wait 16",
            "click relay", "aim -5 3 31", "left", "wait 12",
            "click electrolyzer", "aim 12 0 12", "left", "wait 8",
            "aim -10 2 38", "left", "click link", "aim -5 5 31", "left",
            "aim -5 5 31", "left", "click link", "aim 12 2 12", "left",
            "aim 12 2 12", "left", "click link", "aim ship", "left", "wait 30"
        };
    }
}
