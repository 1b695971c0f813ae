using UnityEngine;

namespace Assets.GameEngine
{
    /// <summary>
    /// Level progress as the older prefs kept it, before the encrypted state existed; level 1 when
    /// nothing was saved.
    /// </summary>
    internal static class PrefsManager
    {
        public static int LevelUnlockedOld => PlayerPrefs.GetInt("LEVEL", 1);

        public static int LastLevelPlayedOld => PlayerPrefs.GetInt("LAST_LEVEL", 1);
    }
}
