// Plain stand-in for the Play Games service: sign-in, leaderboards and achievements. It accepts every
// sign-in unless a test's own call sets SignInRefused; its screens are one line each on standard output.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        /// <summary>
        /// Set by a test's own call only: sign-in is then refused.
        /// </summary>
        public static bool SignInRefused;

        private readonly Dictionary<string, long> _bestScores = new Dictionary<string, long>();

        private PlayGamesPlatform()
        {
            SavedGame = new SavedGameClient(this);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; private set; }

        public ISavedGameClient SavedGame { get; }

        internal bool IsSignedIn { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            IsSignedIn = !SignInRefused;
            callback(IsSignedIn);
        }

        public void SignOut()
        {
            IsSignedIn = false;
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            Console.WriteLine("Play Games: leaderboard " + leaderboardId + " shown");
        }

        public void ShowAchievementsUI()
        {
            Console.WriteLine("Play Games: achievements shown");
        }

        /// <summary>
        /// Keeps the best score of each leaderboard; only a signed-in player can report one.
        /// </summary>
        public void ReportScore(long score, string leaderboardId, Action<bool> callback)
        {
            if (IsSignedIn)
            {
                _bestScores[leaderboardId] = Math.Max(score, _bestScores.GetValueOrDefault(leaderboardId, long.MinValue));
                Console.WriteLine("Play Games: best score on " + leaderboardId + " is " + _bestScores[leaderboardId]);
            }
            callback(IsSignedIn);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork
    }

    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
