using System;
using Assets.GameEngine;
using TalroDor.social;
using UnityEngine;

namespace TalroDor.AA
{
    /// <summary>
    /// The main menu. Its start begins billing and sign-in, and each button raises the event that
    /// StatsManager logs.
    /// </summary>
    public class CanvasManager : MonoBehaviour
    {
        public static event Action GoogleLogin;
        public static event Action MoreGames;
        public static event Action FacebookPage;
        public static event Action RateAppManual;
        public static event Action<bool> SoundOnOff;
        public static event Action<bool> UnlockLevel;
        public static event Action LeaderboardOpened;

        private void Start()
        {
            LeaderboardManager.LEADERBOARDID = GPGSIds.leaderboard_11;
            Iap.Start();
            LeaderboardManager.Init();
        }

        private void OnDestroy()
        {
            Iap.Stop();
        }

        /// <summary>
        /// Clears a refused or skipped sign-in first, so the button signs in after a refusal.
        /// </summary>
        public void OnGoogleLogin()
        {
            GoogleLogin?.Invoke();
            LeaderboardManager.ResetGpgsIgnore();
            LeaderboardManager.AuthAndroid();
        }

        public void OnLeaderboard()
        {
            LeaderboardOpened?.Invoke();
            LeaderboardManager.ShowLeaderboardUI();
        }

        public void OnMoreGames()
        {
            MoreGames?.Invoke();
        }

        public void OnFacebookPage()
        {
            FacebookPage?.Invoke();
        }

        public void OnRateApp()
        {
            RateAppManual?.Invoke();
        }

        public void OnSoundOnOff(bool isOn)
        {
            SoundOnOff?.Invoke(isOn);
        }

        public void OnUnlockLevel(bool isVideoReady)
        {
            UnlockLevel?.Invoke(isVideoReady);
        }
    }
}
