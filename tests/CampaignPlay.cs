namespace LunarHost.Tests
{
    /// <summary>Typed command scripts for the host's LunarPhaseOne scene.</summary>
    public static class CampaignPlay
    {
        /// <summary>Skips the landing story that opens a new campaign.</summary>
        public static readonly string[] Landing = { "wait 1", "key escape", "wait 0.5" };
    }
}
