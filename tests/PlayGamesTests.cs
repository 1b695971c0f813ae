/*
 * Checks how LeaderboardManager signs in to Play Games and merges the game's saved state with a
 * cloud copy. Each test drives LeaderboardManager or CanvasManager, then reads the prefs, the Iap
 * state, the log or the cloud copy. WriteCloud and ReadCloud go through SignedInClient, which
 * signs in first, so a cloud copy can be placed before Init and read back after it.
 */
using System.Text;
using System.Text.RegularExpressions;
using Assets.GameEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using TalroDor.AA;
using TalroDor.social;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayGamesTests : GameTest
    {
        [Fact]
        public void InitSignsInAndActivatesPlayGames()
        {
            // With SignInRefused left false, Init alone completes sign-in and makes Play Games the
            // active social platform.
            LeaderboardManager.Init();
            Assert.True(LeaderboardManager.IsAuthenticated);
            Assert.Same(PlayGamesPlatform.Instance, Social.Active);
            Assert.Equal(1, PlayerPrefs.GetInt("HasSuccessfulGpgsLogin"));
        }

        [Fact]
        public void RefusedSignInIsSkippedUntilReset()
        {
            PlayGamesPlatform.SignInRefused = true;
            LeaderboardManager.Init();
            // A refused sign-in sets IgnoreGpgs, and after that AuthAndroid logs a skip instead of
            // trying.
            Assert.Equal(1, PlayerPrefs.GetInt("IgnoreGpgs"));
            LeaderboardManager.AuthAndroid();
            Assert.Contains("AuthAndroid skip", Output);

            PlayGamesPlatform.SignInRefused = false;
            // The menu's Google login button still signs in while IgnoreGpgs is set.
            new GameObject("Canvas").AddComponent<CanvasManager>().OnGoogleLogin();
            Assert.True(LeaderboardManager.IsAuthenticated);
        }

        [Fact]
        public void PlayerWithProgressGetsOneRetryPerInstall()
        {
            PlayerPrefs.SetInt("LEVEL", 3);
            PlayGamesPlatform.SignInRefused = true;
            LeaderboardManager.Init();
            // With a LEVEL pref of 3, a refused Init tries twice, so the log holds two begins;
            // after ResetGpgsIgnore, one more AuthAndroid makes three.
            Assert.Equal(2, Regex.Matches(Output, "AuthAndroid begin").Count);

            LeaderboardManager.ResetGpgsIgnore();
            LeaderboardManager.AuthAndroid();
            Assert.Equal(3, Regex.Matches(Output, "AuthAndroid begin").Count);
        }

        [Fact]
        public void LeaderboardAndScoresNeedSignIn()
        {
            var menu = new GameObject("Canvas").AddComponent<CanvasManager>();
            LeaderboardManager.LEADERBOARDID = GPGSIds.leaderboard_11;
            // Before sign-in neither the leaderboard nor the score report reaches Play Games, yet
            // afterwards the player is signed in.
            menu.OnLeaderboard();
            LeaderboardManager.ReportScore(GPGSIds.leaderboard_11, 120);
            Assert.DoesNotContain("Play Games: leaderboard", Output);
            Assert.DoesNotContain("Update Score", Output);
            Assert.True(LeaderboardManager.IsAuthenticated);

            // Once signed in, the same calls go through: 120 is recorded on the board and both
            // screens are shown.
            LeaderboardManager.ReportScore(GPGSIds.leaderboard_11, 120);
            menu.OnLeaderboard();
            LeaderboardManager.ShowAchievementsUI();
            Assert.Contains("Play Games: best score on LEADERBOARD_ID_PLACEHOLDER is 120", Output);
            Assert.Contains("Update Score Success", Output);
            Assert.Contains("Play Games: leaderboard LEADERBOARD_ID_PLACEHOLDER shown", Output);
            Assert.Contains("Play Games: achievements shown", Output);
        }

        [Fact]
        public void RicherCloudCopyReplacesCoinsAndSkinsAndTakesTheHigherLocalLevel()
        {
            // Local has 100 unsaved coins and levels 6 and 5; the cloud has 700 coins and levels 2
            // and 2. The cloud wins on coins, spent and skin, but each level keeps the higher
            // value, so 6 and 5 are written back.
            Iap.TopUpCoins(100, false);
            Iap.LevelUnlocked = 6;
            Iap.LastLevelPlayed = 5;
            WriteCloud("{\"cc\":700,\"cs\":200,\"s\":\"Black\",\"os\":[\"Classic\",\"Black\"],\"lm\":2,\"ll\":2}");
            LeaderboardManager.Init();
            Assert.Equal(700, Iap.GetCoinsBalance());
            Assert.Equal(200, Iap.GetCoinsSpent());
            Assert.Equal("Black", Iap.GetCurrentSkin());
            Assert.Contains("\"lm\":6,\"ll\":5", ReadCloud());
        }

        [Fact]
        public void RicherLocalCopyIsWrittenToCloudAndTakesTheHigherCloudLevel()
        {
            // Saving 900 and reloading makes the local copy richer than the cloud's 100, so it is
            // written to the cloud, with the cloud's higher levels 8 and 7.
            Iap.TopUpCoins(900, true);
            DropIapState();
            Iap.GetCoinsBalance();
            WriteCloud("{\"cc\":100,\"lm\":8,\"ll\":7}");
            LeaderboardManager.Init();
            Assert.Equal(8, Iap.LevelUnlocked);
            Assert.Equal(7, Iap.LastLevelPlayed);
            Assert.Equal("{\"cc\":900,\"cs\":0,\"s\":\"Classic\",\"os\":[\"Classic\"],\"lm\":8,\"ll\":7}", ReadCloud());
        }

        [Fact]
        public void StateFirstReadAfterSignInIsTheLocalSave()
        {
            // There is no cloud copy, so after sign-in the balance is the 300 saved locally.
            Iap.TopUpCoins(300, true);
            DropIapState();
            LeaderboardManager.Init();
            Assert.Equal(300, Iap.GetCoinsBalance());
        }

        [Fact]
        public void CloudSkinThatIsNotOwnedFallsBackToClassic()
        {
            // Local state is loaded at 0 first, so the cloud's 50 coins win, but its skin Tesla is
            // not owned and the current skin stays Classic.
            Iap.GetCoinsBalance();
            WriteCloud("{\"cc\":50,\"s\":\"Tesla\"}");
            LeaderboardManager.Init();
            Assert.Equal(50, Iap.GetCoinsBalance());
            Assert.Equal("Classic", Iap.GetCurrentSkin());
        }

        [Theory]
        [InlineData("{\"cc\":300}", "{\"cc\":700}", 700)]
        [InlineData("{\"cc\":700}", "{\"cc\":300}", 700)]
        [InlineData("{\"cc\":500}", "{\"cc\":400,\"cs\":100}", 400)]
        [InlineData("", "{\"cc\":300}", 300)]
        public void ConflictKeepsTheCopyWithMoreCoinsAndTiesGoToUnmerged(string original, string unmerged, int balance)
        {
            // Local state is loaded at 0 first. In the third row, 400 plus 100 spent matches 500,
            // and the unmerged copy is kept; an empty original yields the other copy's 300.
            Iap.GetCoinsBalance();
            WriteCloud(original, unmerged);
            LeaderboardManager.Init();
            Assert.Equal(balance, Iap.GetCoinsBalance());
        }

        private static ISavedGameClient SignedInClient()
        {
            // The instance is reset with the other statics before each test, so it may need
            // creating again.
            if (PlayGamesPlatform.Instance == null)
            {
                PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
            }
            PlayGamesPlatform.Instance.Authenticate(success => { }, false);
            return PlayGamesPlatform.Instance.SavedGame;
        }

        /// <summary>
        /// Commits each copy of the game's saved state on the version they were all opened at, as
        /// devices do: a second copy is a conflict.
        /// </summary>
        private static void WriteCloud(params string[] copies)
        {
            ISavedGameClient client = SignedInClient();
            ISavedGameMetadata opened = null;
            client.OpenWithManualConflictResolution("State", DataSource.ReadCacheOrNetwork, true, null, (status, game) => opened = game);
            foreach (string copy in copies)
            {
                client.CommitUpdate(opened, new SavedGameMetadataUpdate.Builder().Build(), Encoding.UTF8.GetBytes(copy), (status, game) => { });
            }
        }

        private static string ReadCloud()
        {
            ISavedGameClient client = SignedInClient();
            string json = null;
            // json is returned straight after this call, so the read relies on both callbacks
            // having run by then.
            client.OpenWithManualConflictResolution("State", DataSource.ReadCacheOrNetwork, true, null,
                (status, game) => client.ReadBinaryData(game, (readStatus, data) => json = Encoding.UTF8.GetString(data)));
            return json;
        }
    }
}
