/*
 * Builds small scenes of game objects and drives them with SendMessage, the way the engine would,
 * then checks the logged analytics events, the star images and the particle timing. Engine statics
 * such as Time are restored by the base class before each test.
 */
using Assets.GameEngine;
using Assets.GameEngine.Misc;
using Assets.TalroDor.SimpleIAP.Script;
using TalroDor.AA;
using TalroDor.SharingSystem;
using TalroDor.social;
using TalroDor.VSRATE;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SceneTests : GameTest
    {
        [Fact]
        public void MenuShopAndShareEventsAreLoggedToBothServices()
        {
            var stats = new GameObject("Stats");
            stats.AddComponent<StatsManager>();
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<CanvasManager>();
            var shop = new GameObject("Shop");
            shop.AddComponent<SkinManager>();
            var share = new GameObject("Share");
            share.AddComponent<VSSHARE>();
            GameObject[] scene = { stats, canvas, shop, share };

            // Send delivers each message to every object before the next message is sent, so all
            // Awake calls come before any OnEnable. The 30 coins added in between are what the
            // shop view reports.
            Send(scene, "Awake");
            Iap.TopUpCoins(30, true);
            Send(scene, "OnEnable");
            Send(scene, "Start");
            // Start has turned on purchases and completed sign-in.
            Assert.True(Iap.PurchasesEnabled);
            Assert.True(LeaderboardManager.IsAuthenticated);

            canvas.SendMessage("OnGoogleLogin");
            canvas.SendMessage("OnSoundOnOff", false);
            // Billing is not paid here, so the purchase logs a start with the skin name and a
            // cancel with its product id.
            shop.SendMessage("BuyForMoney", "Pink");
            share.SendMessage("OnScreenshotShared", VSSHARE.ShareType.Facebook);
            Assert.Contains("Firebase: ShopView Balance=30 Spent=0", Output);
            Assert.Contains("Facebook: ShopView Balance=30 Spent=0", Output);
            Assert.Contains("Firebase: GoogleLogin", Output);
            Assert.Contains("Facebook: GoogleLogin", Output);
            Assert.Contains("Firebase: SoundOnOff IsOn=False", Output);
            Assert.Contains("Firebase: IapStart Skin=Pink", Output);
            Assert.Contains("Firebase: IapCancelled Skin=skin_pink", Output);
            Assert.Contains("Facebook: ScreenshotShare ShareType=Facebook", Output);
        }

        [Fact]
        public void ClickedStarLightsTheStarsUpToIt()
        {
            var rate = new GameObject("Rate");
            var manager = rate.AddComponent<StarsManager>();
            manager.stars = Enumerable.Range(0, 5).Select(i => new GameObject("Star" + i)).ToArray();
            foreach (GameObject star in manager.stars)
            {
                star.AddComponent<Image>();
            }
            int rating = -1;
            StarsManager.onNewratingEvent += index => rating = index;
            rate.SendMessage("Awake");

            // Clicking index 2 makes stars 0 to 2 opaque and the rest transparent, and sends 2 to
            // the rating event; clicking 0 afterwards fades stars 1 and 2 again.
            rate.SendMessage("OnClicked", 2);
            Assert.Equal(new float[] { 1, 1, 1, 0, 0 }, manager.stars.Select(star => star.GetComponent<Image>().color.a));
            Assert.Equal(2, rating);
            rate.SendMessage("OnClicked", 0);
            Assert.Equal(new float[] { 1, 0, 0, 0, 0 }, manager.stars.Select(star => star.GetComponent<Image>().color.a));
        }

        [Fact]
        public void PausedParticlesMoveOnUnscaledTimeAndPlayAgainOnResume()
        {
            var effect = new GameObject("Effect");
            var particles = effect.AddComponent<ParticleSystem>();
            effect.AddComponent<UnscaledTimeParticle>();
            effect.SendMessage("Awake");
            Time.unscaledDeltaTime = 0.5f;

            // At timeScale 1, Update leaves the particle time alone. At 0 it advances the system
            // by the unscaled 0.5 seconds and keeps it paused, and going back to 1 lets it play.
            effect.SendMessage("Update");
            Assert.Equal(0, particles.time);
            Time.timeScale = 0;
            effect.SendMessage("Update");
            Assert.Equal(0.5f, particles.time);
            Assert.True(particles.isPaused);
            Time.timeScale = 1;
            effect.SendMessage("Update");
            Assert.False(particles.isPaused);
        }

        private static void Send(GameObject[] scene, string message)
        {
            foreach (GameObject gameObject in scene)
            {
                gameObject.SendMessage(message);
            }
        }
    }
}
