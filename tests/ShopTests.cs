/*
 * Drives SkinManager purchases for coins and for money against GoogleIAB and checks the order of
 * the events it raises. The constructor builds one shop per test and records every event as a line
 * of text in _events, so each test compares lines.
 */
using Assets.GameEngine;
using Assets.TalroDor.SimpleIAP.Script;
using Prime31;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests : GameTest
    {
        private readonly List<string> _events = new List<string>();
        private readonly SkinManager _shop;

        public ShopTests()
        {
            _shop = new GameObject("Shop").AddComponent<SkinManager>();
            // VideoReward is the amount that NotEnoughCoins reports, 50 below.
            _shop.VideoReward = 50;
            _shop.gameObject.SendMessage("Awake");
            SkinManager.TryBuyForCoins += (skin, enough) => _events.Add($"TryBuyForCoins {skin} {enough}");
            SkinManager.BoughtForCoins += () => _events.Add("BoughtForCoins");
            SkinManager.NotEnoughCoins += (reward, hasVideo) => _events.Add($"NotEnoughCoins {reward} {hasVideo}");
            SkinManager.IapSucceeded += productId => _events.Add($"IapSucceeded {productId}");
            SkinManager.IapCancelled += productId => _events.Add($"IapCancelled {productId}");
            SkinManager.IapFailed += (productId, error) => _events.Add($"IapFailed {productId} {error}");
        }

        [Fact]
        public void BuyForCoinsMovesThePriceToSpent()
        {
            // 500 coins buy Bloody and leave 100, so its price of 400 moves to spent. Tesla then
            // costs more than 100, and neither balance nor spent changes.
            Iap.TopUpCoins(500, false);
            _shop.BuyForCoins("Bloody");
            Assert.Equal(new[] { "TryBuyForCoins Bloody True", "BoughtForCoins" }, _events);
            Assert.Equal(100, Iap.GetCoinsBalance());
            Assert.Equal(400, Iap.GetCoinsSpent());
            Assert.True(Iap.OwnsSkin("Bloody"));

            _events.Clear();
            _shop.BuyForCoins("Tesla");
            Assert.Equal(new[] { "TryBuyForCoins Tesla False", "NotEnoughCoins 50 False" }, _events);
            Assert.Equal(100, Iap.GetCoinsBalance());
            Assert.Equal(400, Iap.GetCoinsSpent());
            Assert.False(Iap.OwnsSkin("Tesla"));
        }

        [Fact]
        public void BuyForMoneyIsCancelledUnpaidAndOwnedWhenPaid()
        {
            Iap.Start();
            _shop.BuyForMoney("Black");
            Assert.Equal("IapCancelled skin_black", _events.Last());
            Assert.False(Iap.OwnsSkin("Black"));

            // Paying makes the purchase succeed, and ownership survives DropIapState, so it was
            // saved.
            GoogleIAB.Paid = true;
            _shop.BuyForMoney("Black");
            Assert.Equal("IapSucceeded skin_black", _events.Last());
            DropIapState();
            Assert.True(Iap.OwnsSkin("Black"));
        }

        [Fact]
        public void BuyForMoneyFailsWithoutSkuOrBilling()
        {
            Iap.Start();
            // Classic has no SKU, so the failure carries an empty product id; after Stop, billing
            // itself reports error 3.
            _shop.BuyForMoney("Classic");
            Assert.Equal("IapFailed  Can not find SKU for Classic", _events.Last());

            Iap.Stop();
            _shop.BuyForMoney("Pink");
            Assert.Equal("IapFailed skin_pink [3]: Billing service unavailable", _events.Last());
        }

        [Fact]
        public void InventoryFillsPricesAndRestoresStorePurchases()
        {
            // Only skin_tesla is listed, so Start fills its price, while skin_gold gets a price of
            // 0 and no currency code.
            GoogleIAB.Listing.Add(new GoogleSkuInfo { productId = "skin_tesla", price = "$1.99", priceCurrencyCode = "USD", priceAmountMicros = 1990000 });
            Iap.Start();
            Assert.True(Iap.GetSkinInfo("Tesla").HasIapPrice);
            Assert.Equal("$1.99", Iap.GetSkinInfo("Tesla").IapPrice);
            Assert.Equal(1.99f, Iap.GetPrice("skin_tesla"));
            Assert.Equal("$1.99", Iap.GetFormattedPrice("skin_tesla"));
            Assert.Equal("USD", Iap.GetCurrencyCode("skin_tesla"));
            Assert.Equal(0, Iap.GetPrice("skin_gold"));
            Assert.Null(Iap.GetCurrencyCode("skin_gold"));

            GoogleIAB.Paid = true;
            _shop.BuyForMoney("Tesla");
            // Dropping both the Iap state and the prefs removes local ownership; the next Start
            // restores it from the store's record of the paid purchase.
            DropIapState();
            PlayerPrefs.DeleteAll();
            Assert.False(Iap.OwnsSkin("Tesla"));
            Iap.Start();
            Assert.True(Iap.OwnsSkin("Tesla"));
        }
    }
}
