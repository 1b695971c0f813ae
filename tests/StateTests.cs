/*
 * Checks Iap's local state: coin top-ups, skin choice, levels and the encrypted save in the
 * IapState pref, each reloaded through DropIapState to see what was kept.
 */
using Assets.GameEngine;
using Assets.GameEngine.Security;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StateTests : GameTest
    {
        [Fact]
        public void TopUpChangesBalanceAndSavesOnlyWhenAsked()
        {
            int changes = 0;
            Iap.CoinsBalanceChanged += () => changes++;
            Iap.TopUpCoins(250, true);
            // Both top-ups raise CoinsBalanceChanged, but only the saved 250 survives the reload;
            // the unsaved minus 50 is lost.
            Iap.TopUpCoins(-50, false);
            Assert.Equal(2, changes);
            Assert.Equal(200, Iap.GetCoinsBalance());

            DropIapState();
            Assert.Equal(250, Iap.GetCoinsBalance());
            Assert.Equal(0, Iap.GetCoinsSpent());
        }

        [Fact]
        public void SetSkinRefusesUnownedSkin()
        {
            Assert.False(Iap.SetSkin("Black"));
            Assert.Equal("Classic", Iap.GetCurrentSkin());

            Iap.TopUpCoins(100, false);
            Iap.PurchaseSkinForCoins("Black");
            Assert.True(Iap.SetSkin("Black"));
            Assert.Equal("Black", Iap.GetCurrentSkin());
            Assert.Equal(100, Iap.GetSkinInfo("Black").CoinsPrice);
        }

        [Fact]
        public void LevelsStartFromOlderPrefsAndPersist()
        {
            // With no saved state, the unlocked level comes from the LEVEL pref and the last
            // played level starts at 1.
            PlayerPrefs.SetInt("LEVEL", 7);
            Assert.Equal(7, Iap.LevelUnlocked);
            Assert.Equal(1, Iap.LastLevelPlayed);

            Iap.LevelUnlocked = 9;
            Iap.LastLevelPlayed = 8;
            Iap.SaveState();
            DropIapState();
            Assert.Equal(9, Iap.LevelUnlocked);
            Assert.Equal(8, Iap.LastLevelPlayed);
        }

        [Fact]
        public void SavedStateIsEncryptedAndBoundToThePassword()
        {
            Iap.TopUpCoins(300, true);
            Assert.DoesNotContain("\"cc\"", PlayerPrefs.GetString("IapState"));
            DropIapState();
            Assert.Equal(300, Iap.GetCoinsBalance());

            // A state encrypted with another password does not load, and the balance falls back to
            // 0.
            PlayerPrefs.SetString("IapState", EncDec.Encrypt("{\"cc\":900}", "another device"));
            DropIapState();
            Assert.Equal(0, Iap.GetCoinsBalance());
        }
    }
}
