/*
 * Signs the player into Google Play Games and only allows leaderboard and achievement calls once
 * signed in. Sign-in state lives in static fields and PlayerPrefs flags. Init sets logging, then
 * calls AuthAndroid, which creates the platform instance if needed and authenticates. A lasting
 * failure sets IgnoreGpgs, so later attempts are skipped until ResetGpgsIgnore clears it. Score
 * reports and the achievements UI start a sign-in instead of acting when the player is not
 * authenticated.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Assets.GameEngine;

namespace TalroDor.social{
    public static class LeaderboardManager {

		public static bool LEADERBOARD_INIT_IS_INITIALIZED = false;
        private static ILeaderboard lb;

		private static Action<bool> _authCallback;
		private static Action<bool> _successCallback;
		private static Action<bool> _secondSuccessCallback;

        /// <summary>
        /// Kept in PlayerPrefs under a fixed key and saved on every set, so it survives restarts.
        /// </summary>
        public static string LEADERBOARDID
        {
            get
            {
                return PlayerPrefs.GetString("__LEADERBOARDID");
            }
            set
            {

                Debug.Log("setting leaderboard id = " + value);
                PlayerPrefs.SetString("__LEADERBOARDID", value);
                PlayerPrefs.Save();
            }
        }

		public static void Init()
		{
			GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = !EnvironmentSettings.GpgsLoggingDisabled;

			AuthAndroid();
		}

		internal static bool IsAuthenticated { get; private set; }
		/// <summary>
		/// Blocks overlapping sign-in attempts while a callback is pending; _isLastAuthSucceeded
		/// starts true so the first attempt is allowed.
		/// </summary>
		private static bool _isAuthCalled = false;
		private static bool _isLastAuthSucceeded = true;

		public static void AuthAndroid()
		{
			if (_isAuthCalled)
			{
				return;
			}

			_isAuthCalled = true;

			// A stored 1 means earlier sign-in failed and attempts are skipped.
			int ignore = PlayerPrefs.GetInt("IgnoreGpgs", 0);

			if (ignore == 0 && _isLastAuthSucceeded)
			{
				bool hasSucceededBefore = PlayerPrefs.GetInt("HasSuccessfulGpgsLogin", 0) == 1;

				Debug.Log("AuthAndroid begin " + hasSucceededBefore);

				if (PlayGamesPlatform.Instance == null)
				{
					InitGpgs();
				}

				// If initialization still produced no instance, stop trying and set IgnoreGpgs so
				// later calls skip.
				if (PlayGamesPlatform.Instance == null)
				{
					_isAuthCalled = false;
					_isLastAuthSucceeded = false;
					PlayerPrefs.SetInt("IgnoreGpgs", 1);
					PlayerPrefs.Save();
				}
				else
				{
					PlayGamesPlatform.Instance.Authenticate(
						(success) =>
						{
							_isAuthCalled = false;
							_isLastAuthSucceeded = success;

							Debug.Log("AuthAndroid success = " + success);

							if (success)
							{
								PlayerPrefs.SetInt("HasSuccessfulGpgsLogin", 1);
								PlayerPrefs.SetInt("IgnoreGpgs", 0);
								IsAuthenticated = true;
							}
							else
							{
								// Retries once after SignOut, only for a player who has never
								// signed in successfully, already has LEVEL saved, and has not
								// tried this before. DidTryLogoff is saved first so the retry
								// cannot loop.
								if (PlayerPrefs.GetInt("HasSuccessfulGpgsLogin", 0) == 0 && PlayerPrefs.HasKey("LEVEL") && PlayerPrefs.GetInt("DidTryLogoff", 0) == 0)
								{
									PlayerPrefs.SetInt("DidTryLogoff", 1);
									PlayerPrefs.Save();
									PlayGamesPlatform.Instance.SignOut();
									// AuthAndroid skips unless this is true; _isAuthCalled was
									// already cleared above.
									_isLastAuthSucceeded = true;

									AuthAndroid(); // retry now that we called SignOut
									return;
								}

								PlayerPrefs.SetInt("IgnoreGpgs", 1);
							}

							PlayerPrefs.Save();

							if (success)
							{
								// Activation happens only after success and makes this platform
								// Social.Active, which ReportScore uses.
								PlayGamesPlatform.Activate();
								Iap.EnsureCloudStateLoaded();
							}

						}, hasSucceededBefore);
				}

				Debug.Log("AuthAndroid end");
			}
			else
			{
				Debug.Log("AuthAndroid skip");
			}
        }

		private static void InitGpgs()
		{
			Debug.Log("InitGpgs");

			PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
				.EnableSavedGames()
				.Build();

			PlayGamesPlatform.InitializeInstance(config);
		}

		/// <summary>
		/// Clears both guards and the ignore flag so the next AuthAndroid call really attempts
		/// sign-in.
		/// </summary>
		internal static void ResetGpgsIgnore()
		{
			_isAuthCalled = false;
			_isLastAuthSucceeded = true;
			PlayerPrefs.SetInt("IgnoreGpgs", 0);
			PlayerPrefs.Save();
		}

        private static void serviceNotReadyHandler(string error) {
            Debug.Log("Service is not ready");
        }

        private static void serviceReadyHandler() {
            Debug.Log("Service is ready");
        }

        public static void ProcessAuthentication(bool success) {
        }

        public static void ShowLeaderboardUI() {

			// Unlike the other calls, this one does nothing when not signed in and starts no
			// sign-in.
			if (IsAuthenticated)
			{
				PlayGamesPlatform.Instance.ShowLeaderboardUI(LEADERBOARDID);
			}
        }

        public static void ShowAchievementsUI() {
            if (IsInitialized())
            {
                Social.ShowAchievementsUI();
            }
            else
            {
                AuthAndroid();
            }
        }

        /// <summary>
        /// Reports the authentication result set in the Authenticate callback.
        /// </summary>
        public static bool IsInitialized() {
			return IsAuthenticated;

        }

        public static void ReportScore(string leaderboardID, int score) {

            if (IsInitialized())
            {
                Social.Active.ReportScore(score, leaderboardID, success => {

                    if (success)
                    {
                        Debug.Log("Update Score Success");
                    }
                    else
                    {
                        Debug.Log("Update Score Fail");
                    }

                });
            }
            else
            {
                AuthAndroid();
            }
           
        }

        /// <summary>
        /// Uses the stored LEADERBOARDID. When not signed in, the score is dropped and only a
        /// sign-in attempt starts.
        /// </summary>
        public static void ReportScore(int score) {

            if (IsInitialized())
            {
                Social.Active.ReportScore(score, LEADERBOARDID, success => {

                    if (success)
                    {
                        Debug.Log("Update Score Success");
                    }
                    else
                    {
                        Debug.Log("Update Score Fail");
                    }

                });
            }
            else
            {
                AuthAndroid();
            }

        }


    }
}
