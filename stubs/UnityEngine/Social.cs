// Plain stand-in for the Unity engine's social API: the active platform and what the game asks of it.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        void ReportScore(long score, string board, Action<bool> callback);

        void ShowAchievementsUI();
    }

    public interface ILeaderboard
    {
    }
}
