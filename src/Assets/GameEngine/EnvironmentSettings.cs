namespace Assets.GameEngine
{
    /// <summary>
    /// Build switches, all off in a release build. UnlockAllSkins would count every skin as owned,
    /// so it stays off.
    /// </summary>
    internal static class EnvironmentSettings
    {
        public const bool IapLoggingDisabled = false;
        public const bool GpgsLoggingDisabled = false;
        public const bool UnlockAllSkins = false;
    }
}
