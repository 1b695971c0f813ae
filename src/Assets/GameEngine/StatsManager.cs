/*
 * Forwards UI, sharing and shop events to both Firebase Analytics and Facebook App Events. Awake
 * starts the Facebook SDK, keeps the object across scene loads, then attaches lambdas to events on
 * VSSHARE, CanvasManager and SkinManager. Each lambda turns its arguments into strings and calls a
 * FireEvent overload taking zero, one or two name/value pairs, which logs the same event to both
 * services.
 */
using System;
using TalroDor.AA;
using TalroDor.SharingSystem;
using Firebase.Analytics;
using Facebook.Unity;
using Assets.TalroDor.SimpleIAP.Script;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.GameEngine
{
    public class StatsManager : MonoBehaviour
    {
        public void Awake()
        {
            // The SDK is initialized before any handler is attached, so no handler here can reach
            // FB.LogAppEvent ahead of FB.Init.
            FB.Init();
            DontDestroyOnLoad(gameObject);

           VSSHARE.ScreenshotShared += type => FireEvent("ScreenshotShare", "ShareType", type.ToString());
            CanvasManager.GoogleLogin += () => FireEvent("GoogleLogin");
            CanvasManager.MoreGames += () => FireEvent("MoreGames");
            CanvasManager.FacebookPage += () => FireEvent("FacebookPage");
            CanvasManager.RateAppManual += () => FireEvent("RateAppManual");
            CanvasManager.SoundOnOff += isOn =>FireEvent("SoundOnOff", "IsOn", isOn.ToString());
            CanvasManager.UnlockLevel += isVideoReady => FireEvent("UnlockLevel", "VideoReady", isVideoReady.ToString());
            CanvasManager.LeaderboardOpened += () => FireEvent("LeaderboardOpened");

            // Balance and spent coins are read from Iap each time the event fires, not once at
            // subscription.
            SkinManager.View += () => FireEvent("ShopView","Balance",Iap.GetCoinsBalance().ToString(), "Spent", Iap.GetCoinsSpent().ToString());
            SkinManager.IapStart += product => FireEvent("IapStart", "Skin", product);
            SkinManager.IapSucceeded += productId => FireEvent("IapSucceeded", "Skin", productId);
            SkinManager.IapCancelled += productId => FireEvent("IapCancelled", "Skin", productId);
            SkinManager.IapFailed += (productId, errorMessage) => FireEvent("IapFailed", "Skin", productId, "Error", errorMessage);
            SkinManager.TryBuyForCoins += (productId, enoughCoins) => FireEvent("TryBuyForCoins", "Skin", productId, "EnoughCoins", enoughCoins.ToString());
            SkinManager.BoughtForCoins += () => FireEvent("BoughtForCoins");
            // Booleans and the reward go through ToString, so a bool is logged as "True" or
            // "False".
            SkinManager.NotEnoughCoins += (reward, hasVideo) =>FireEvent("NotEnoughCoins", "Reward",reward.ToString(),"HasVideo",hasVideo.ToString());

        }

        private void FireEvent(string eventName)
        {
            FirebaseAnalytics.LogEvent(eventName);
            FB.LogAppEvent(eventName);
        }

        private void FireEvent(string eventName, string parameterName, string parameterValue)
        {
            FirebaseAnalytics.LogEvent(eventName, parameterName, parameterValue);
            // The null leaves the Facebook value-to-sum unset; the single pair travels as a
            // one-entry dictionary.
            FB.LogAppEvent(eventName, null, new System.Collections.Generic.Dictionary<string, object> { { parameterName, parameterValue } });
        }

        private void FireEvent(string eventName, string parameterName1, string parameterValue1, string parameterName2, string parameterValue2)
        {
            // Firebase takes separate Parameter objects, while Facebook gets a dictionary built
            // with Add, so two equal parameter names would throw there.
            FirebaseAnalytics.LogEvent(eventName, new Parameter(parameterName1, parameterValue1), new Parameter(parameterName2, parameterValue2));
            FB.LogAppEvent(eventName, null, new System.Collections.Generic.Dictionary<string, object> { { parameterName1, parameterValue1 }, { parameterName2, parameterValue2 } });
        }
    }
}
