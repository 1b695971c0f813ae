using System;
using Assets.GameEngine;
using UnityEngine;

namespace Assets.TalroDor.SimpleIAP.Script
{
    /// <summary>
    /// The shop screen. It buys skins through Iap and raises an event at each step for StatsManager.
    /// </summary>
    public class SkinManager : MonoBehaviour
    {
        public static event Action View;
        public static event Action<string> IapStart;
        public static event Action<string> IapSucceeded;
        public static event Action<string> IapCancelled;
        public static event Action<string, string> IapFailed;
        public static event Action<string, bool> TryBuyForCoins;
        public static event Action BoughtForCoins;
        public static event Action<int, bool> NotEnoughCoins;

        /// <summary>
        /// The coins a rewarded video would pay.
        /// </summary>
        public int VideoReward;

        private void Awake()
        {
            Iap.PurchaseDone += OnPurchaseDone;
        }

        private void OnDestroy()
        {
            Iap.PurchaseDone -= OnPurchaseDone;
        }

        private void OnEnable()
        {
            View?.Invoke();
        }

        /// <summary>
        /// No rewarded-video provider is part of the game, so a shortfall never offers a ready video.
        /// </summary>
        public void BuyForCoins(string skin)
        {
            TryBuyForCoins?.Invoke(skin, Iap.GetCoinsBalance() >= Iap.GetSkinInfo(skin).CoinsPrice);
            if (Iap.PurchaseSkinForCoins(skin))
            {
                BoughtForCoins?.Invoke();
            }
            else
            {
                NotEnoughCoins?.Invoke(VideoReward, false);
            }
        }

        public void BuyForMoney(string skin)
        {
            IapStart?.Invoke(skin);
            Iap.PurchaseSkinForMoney(skin);
        }

        private void OnPurchaseDone(string productId, bool success, bool cancelledByUser, string errorMessage)
        {
            if (success)
            {
                IapSucceeded?.Invoke(productId);
            }
            else if (cancelledByUser)
            {
                IapCancelled?.Invoke(productId);
            }
            else
            {
                IapFailed?.Invoke(productId, errorMessage);
            }
        }
    }
}
