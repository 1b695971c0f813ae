/*
 * Enumerates six tabs, Welcome through ShareSettings, in declaration order.
 */
namespace TalroDor
{
    public enum VSTab
    {
        /// <summary>
        /// Welcome is 0, the enum default.
        /// </summary>
        Welcome,
        ComboPack,
        AdsSettings,
        LeaderboardSettings,
        RateSettings,
        ShareSettings
    }
}
