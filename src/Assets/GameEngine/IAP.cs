/*
 * Keeps the player's coins, owned skins, selected skin and level progress, and sells skins through
 * Google Play billing. All of it lives in one IapState object. That object is loaded lazily from
 * an encrypted PlayerPrefs entry and, when the player is signed in, merged once per session with a
 * Play Games saved game. Each SaveState call writes locally first and then to the cloud. Start
 * subscribes to GoogleIABManager events; billing support triggers an inventory query whose results
 * set store prices on SkinInfos and grant skins already bought. A purchase begins in
 * PurchaseProduct and ends in the success or failure handler, which clears IapInProgress and
 * raises PurchaseDone.
 */
using System.Collections.Generic;
using Assets.GameEngine.Billing;
using Assets.GameEngine.Common;
using Assets.GameEngine.Common.JsonSerialization;
using Assets.GameEngine.Security;
using CodeStage.AntiCheat.ObscuredTypes;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using Newtonsoft.Json;
using Prime31;
using UnityEngine;

namespace Assets.GameEngine
{
    internal static class Iap
    {
        internal static class Products
        {
            internal static readonly string SkinBlack = "skin_black";
            internal static readonly string SkinPurple = "skin_purple";
            internal static readonly string SkinPink = "skin_pink";
            internal static readonly string SkinBloody = "skin_bloody";
            internal static readonly string SkinTesla = "skin_tesla";
        }

        /// <summary>
        /// productId is null when the request is rejected before reaching the store, either because
        /// another purchase is running or because the skin has no SKU.
        /// </summary>
        internal delegate void PurchaseDoneDelegate(string productId, bool success, bool cancelledByUser, string errorMessage);

        /// <summary>
        /// Listeners are invoked with ?.Invoke, so raising these with no subscribers is a no-op.
        /// </summary>
        internal static event System.Action            PurchasesEnabledChanged;
        internal static event System.Action            ProductsUpdated;
        internal static event System.Action            SkinPurchased;
        internal static event System.Action            CoinsBalanceChanged;
        internal static event PurchaseDoneDelegate     PurchaseDone;

        internal static bool PurchasesEnabled = false;
        /// <summary>
        /// Set by PurchaseProduct and cleared only by the purchase success or failure handler;
        /// while it is true, further purchase requests are reported as failures at once.
        /// </summary>
        internal static bool IapInProgress = false;

        /// <summary>
        /// The same saved-game name is opened for both cloud loads and cloud saves.
        /// </summary>
        private const string GoogleDriveStateFile = "State";

        private static string _lastProductId;

        /// <summary>
        /// Passed to the inventory query as SKUs, so only these products get prices and count as
        /// owned purchases.
        /// </summary>
        private static readonly List<string> ManagedProductIds = new List<string>
        {
            Products.SkinBlack,
            Products.SkinPurple,
            Products.SkinPink,
            Products.SkinBloody,
            Products.SkinTesla
        };
        private static readonly string[] SKUs = ManagedProductIds.ToArray();
        /// <summary>
        /// Kept as the exact inverse of SkinName2Sku; a skin missing from either map can't be
        /// bought with money or granted from a purchase.
        /// </summary>
        private static readonly Dictionary<string, string> Sku2SkinName = new Dictionary<string, string>
        {
            {"skin_black", "Black"},
            {"skin_purple", "Purple"},
            {"skin_pink", "Pink"},
            {"skin_bloody", "Bloody"},
            {"skin_tesla", "Tesla"},
        };
        private static readonly Dictionary<string, string> SkinName2Sku = new Dictionary<string, string>
        {
            {"Black", "skin_black"},
            {"Purple", "skin_purple"},
            {"Pink", "skin_pink"},
            {"Bloody", "skin_bloody"},
            {"Tesla", "skin_tesla"},
        };

        /// <summary>
        /// Serialized as JSON with short keys, both for the encrypted local copy and the cloud
        /// copy; coin and level values use ObscuredInt with a converter.
        /// </summary>
        private class IapState
        {
            [JsonProperty("cc")]
            [JsonConverter(typeof(ObscuredIntConverter))]
            public ObscuredInt CoinsCurrent = 0;
            [JsonProperty("cs")]
            [JsonConverter(typeof(ObscuredIntConverter))]
            public ObscuredInt CoinsSpent = 0;
            [JsonProperty("s")]
            public string CurrentSkin = "Classic";
            [JsonProperty("os")]
            public List<string> OwnedSkins = new List<string> { "Classic" };
            /// <summary>
            /// A fresh state, used when nothing was saved or decryption fails, starts its level
            /// values from PrefsManager.
            /// </summary>
            [JsonProperty("lm")]
            [JsonConverter(typeof(ObscuredIntConverter))]
            public ObscuredInt MaxLevelUnlocked = PrefsManager.LevelUnlockedOld;
            [JsonProperty("ll")]
            [JsonConverter(typeof(ObscuredIntConverter))]
            public ObscuredInt LastLevelPlayed = PrefsManager.LastLevelPlayedOld;

            /// <summary>
            /// Used as the measure of progress in cloud conflicts and merges. Buying with coins
            /// moves value from current to spent, so the total stays the same; for example 50
            /// current plus 150 spent gives 200.
            /// </summary>
            [JsonIgnore]
            public int CoinsTotal => CoinsCurrent + CoinsSpent;
        }

        private static bool _isCloudDataLoaded = false;
        /// <summary>
        /// Set before the cloud load starts and never reset, so a failed cloud load is not retried
        /// in the same session.
        /// </summary>
        private static bool _isCloudDataLoadRequested = false;

        private static IapState _state;
        /// <summary>
        /// Loaded lazily on first access from the local save, and when signed in the cloud copy is
        /// merged in later, once per session.
        /// </summary>
        private static IapState State
        {
            get
            {
                // First access loads the local copy synchronously, so callers get a usable state
                // at once; the cloud copy arrives later through callbacks and is merged in.
                if (_state == null)
                {
                    LoadStateLocal();
                    EnsureCloudStateLoaded();
                }
                return _state;
            }
        }

        private static string GetPasswordModifier()
        {
            return "PASSWORD_MODIFIER_PLACEHOLDER";
        }

        /// <summary>
        /// The local save is encrypted with a password ending in Synchronizer.DeviceId, so it
        /// depends on that id.
        /// </summary>
        private static string IapPassword => "PASSWORD_PREFIX_PLACEHOLDER" + GetPasswordModifier() + "PASSWORD_SUFFIX_PLACEHOLDER" + Synchronizer.DeviceId;

        private static void LoadState()
        {
            // When signed in, the local copy is not read here; the saved-game callback reads the
            // cloud data, or falls back to LoadStateLocal if opening fails.
            if (global::TalroDor.social.LeaderboardManager.IsAuthenticated)
            {
                LogSerialization("LoadState from cloud");
                PlayGamesPlatform.Instance.SavedGame.OpenWithManualConflictResolution(
                    GoogleDriveStateFile,
                    DataSource.ReadCacheOrNetwork,
                    true,
                    ConflictCallback,
                    (status, game) => OnSavedStateOpened(status, game, false));
            }
            else
            {
                LoadStateLocal();
            }
        }

        internal static void EnsureCloudStateLoaded()
        {
            if (!_isCloudDataLoadRequested && global::TalroDor.social.LeaderboardManager.IsAuthenticated)
            {
                LogSerialization("EnsureCloudStateLoaded");
                _isCloudDataLoadRequested = true;
                LoadState();
            }
        }

        private static void LoadStateLocal()
        {
            LogSerialization("LoadStateLocal");
            // Decryption or JSON errors are caught and only logged; _state is then left as it was,
            // or replaced by a default state if it was null.
            string encryptedLocalState = PlayerPrefs.GetString("IapState", null);
            if (!string.IsNullOrEmpty(encryptedLocalState))
            {
                try
                {
                    string localState = EncDec.Decrypt(encryptedLocalState, IapPassword);
                    LogSerialization("Loaded state " + localState);
                    _state = localState.FromJson<IapState>();
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Unable to load iap state: " + e.Message);
                }
            }
            // If no entry is stored, an existing in-memory state is kept rather than reset.
            if (_state == null)
            {
                _state = new IapState();
            }
        }

        internal static void SaveState()
        {
            // The local write happens first and does not wait for the cloud, so progress is kept
            // even when the cloud open fails or the player is signed out.
            SaveStateLocal();
            if (global::TalroDor.social.LeaderboardManager.IsAuthenticated)
            {
                LogSerialization("Trying to open saved game from cloud");
                PlayGamesPlatform.Instance.SavedGame.OpenWithManualConflictResolution(
                    GoogleDriveStateFile,
                    DataSource.ReadCacheOrNetwork,
                    true,
                    ConflictCallback,
                    (status, game) => OnSavedStateOpened(status, game, true));
            }
        }

        private static string SaveStateLocal()
        {
            string localState = State.ToJson();
            LogSerialization("SaveStateLocal " + localState);
            string encryptedLocalState = EncDec.Encrypt(localState, IapPassword);
            PlayerPrefs.SetString("IapState", encryptedLocalState);
            PlayerPrefs.Save();
            return localState;
        }

        /// <summary>
        /// Called when the cloud holds two versions. A side with no data loses to the other;
        /// otherwise the version with the larger CoinsTotal wins and ties go to unmerged. For
        /// example, original 300 against unmerged 300 picks unmerged.
        /// </summary>
        private static void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
        {
            if (originalData == null)
            {
                LogSerialization("Conflict resolution -> unmerged (original=null)");
                resolver.ChooseMetadata(unmerged);
                return;
            }
            else if (unmergedData == null)
            {
                LogSerialization("Conflict resolution -> original (unmerged=null)");
                resolver.ChooseMetadata(original);
                return;
            }

            IapState originalState = GetState(originalData);
            int originalTotal = originalState?.CoinsTotal ?? 0;
            IapState unmergedState = GetState(unmergedData);
            int unmergedTotal = unmergedState?.CoinsTotal ?? 0;
            var chosen = originalTotal > unmergedTotal ? original : unmerged;
            resolver.ChooseMetadata(chosen);

            LogSerialization("Conflict resolution -> " + (originalTotal > unmergedTotal ? "original" : "unmerged")
                + "\nORIG=" + originalState.ToJson() + ", UNMERGED=" + unmergedState.ToJson());
        }

        private static IapState GetState(byte[] savedData)
        {
            // When GetCountSafe reports no bytes, null is returned and the conflict callback
            // counts that side as a total of 0.
            if (savedData.GetCountSafe() > 0)
            {
                var json = System.Text.UTF8Encoding.UTF8.GetString(savedData);
                return json.FromJson<IapState>();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Routes the opened saved game to a read or a commit. If opening fails, it falls back to
        /// the local copy: a load re-reads PlayerPrefs and a save writes PlayerPrefs again.
        /// </summary>
        private static void OnSavedStateOpened(SavedGameRequestStatus status, ISavedGameMetadata game, bool isSaving)
        {
            LogSerialization("OnSavedStateOpened " + status + ", isSaving " + isSaving);
            if (status == SavedGameRequestStatus.Success)
            {
                if (isSaving)
                {
                    SaveState(game);
                }
                else
                {
                    LoadState(game);
                }
            }
            else
            {
                if (!isSaving)
                {
                    LoadStateLocal();
                }
                else
                {
                    SaveStateLocal();
                }
            }
        }

        private static void LoadState(ISavedGameMetadata game)
        {
            LogSerialization("LoadState");
            // The bytes arrive in OnSavedStateDataRead, which merges them into the local state.
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, OnSavedStateDataRead);
        }

        private static void SaveState(ISavedGameMetadata game)
        {
            string json = State.ToJson();
            LogSerialization("SaveState " + json);
            byte[] bytes = System.Text.UTF8Encoding.UTF8.GetBytes(json);

            // The builder is left empty, so the commit changes only the data bytes and sets no
            // description or other metadata.
            var updateBuilder = new SavedGameMetadataUpdate.Builder();
            SavedGameMetadataUpdate metadataUpdate = updateBuilder.Build();
            PlayGamesPlatform.Instance.SavedGame.CommitUpdate(game, metadataUpdate, bytes, OnSavedStateDataWritten);
        }

        private static void OnSavedStateDataRead(SavedGameRequestStatus status, byte[] savedData)
        {
            // On a failed read or empty data, nothing is merged and the local state stays in use.
            if (status == SavedGameRequestStatus.Success && savedData.GetCountSafe() > 0)
            {
                string json = System.Text.UTF8Encoding.UTF8.GetString(savedData);
                LogSerialization("OnSavedStateDataRead " + json);
                var cloudState = json.FromJson<IapState>();
                MergeCloudStateToLocalState(cloudState);
                _isCloudDataLoaded = true;
                return;
            }
            LogSerialization("OnSavedStateDataRead " + status);
        }

        private static void MergeCloudStateToLocalState(IapState cloudState)
        {
            bool needToSaveLocal = false;
            bool needToSaveCloud = false;
            // A null cloud state leaves local data unchanged and only rewrites it to PlayerPrefs.
            if (cloudState == null)
            {
                SaveStateLocal();
                return;
            }

            // Coins and skins move as one block, chosen by total coins. For example, local 500
            // against cloud 400 keeps local and pushes it up. Local 500 against cloud 500, with
            // the cloud owning three skins to local's two, copies the cloud block down, including
            // its selected skin.
            if (State.CoinsTotal > cloudState.CoinsTotal) // save local to cloud
            {
                LogSerialization("MergeCloudStateToLocalState local " + _state.ToJson() + " to cloud " + cloudState.ToJson());
                needToSaveCloud = true;
            }
            else if (_state.CoinsTotal < cloudState.CoinsTotal || _state.OwnedSkins.Count < cloudState.OwnedSkins.Count) // save cloud to local
            {
                LogSerialization("MergeCloudStateToLocalState local " + _state.ToJson() + " from cloud " + cloudState.ToJson());
                _state.CoinsCurrent = cloudState.CoinsCurrent;
                _state.CoinsSpent = cloudState.CoinsSpent;
                _state.CurrentSkin = cloudState.CurrentSkin;
                _state.OwnedSkins = cloudState.OwnedSkins;
                // The cloud skin list replaces the local one, so skins known from store purchases
                // are added back.
                UpdateOwnedSkinsFromPurchases();
                needToSaveLocal = true;
            }
            else
            {
                LogSerialization("MergeCloudStateToLocalState - no merge needed");
            }

            // Level progress is merged on its own, by highest unlocked level, whatever happened
            // with coins; the last played level always travels with it.
            if (_state.MaxLevelUnlocked > cloudState.MaxLevelUnlocked)
            {
                LogSerialization("MergeCloudStateToLocalState updating cloud max level to " + _state.MaxLevelUnlocked);
                cloudState.MaxLevelUnlocked = _state.MaxLevelUnlocked;
                cloudState.LastLevelPlayed = _state.LastLevelPlayed;
                needToSaveCloud = true;
            }
            else if (_state.MaxLevelUnlocked < cloudState.MaxLevelUnlocked)
            {
                LogSerialization("MergeCloudStateToLocalState updating local max level to " + cloudState.MaxLevelUnlocked);
                _state.MaxLevelUnlocked = cloudState.MaxLevelUnlocked;
                _state.LastLevelPlayed = cloudState.LastLevelPlayed;
                needToSaveLocal = true;
            }

            // SaveState also writes locally, so a local-only save is needed only when nothing has
            // to go to the cloud.
            if (needToSaveCloud)
            {
                SaveState();
            }
            else if (needToSaveLocal)
            {
                SaveStateLocal();
            }
        }

        /// <summary>
        /// The commit result is only logged; a failed cloud write is not retried, and the local
        /// copy has already been saved.
        /// </summary>
        private static void OnSavedStateDataWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            LogSerialization("OnSavedStateDataWritten " + status);
        }

        internal static void Start()
        {
            // Once billing is reported as supported, later calls return without subscribing or
            // initializing again.
            if (PurchasesEnabled)
            {
                return;
            }

            GoogleIABManager.billingSupportedEvent += OnBillingSupported;
            GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
            GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;

            GoogleIAB.enableLogging(!EnvironmentSettings.IapLoggingDisabled);
            // Signature auto-verification is turned on before init, so it applies to purchases and
            // inventory reported after initialization.
            GoogleIAB.setAutoVerifySignatures(true);
            // set your public key then call init
            GoogleIAB.init(
                "YOUR_GOOGLE_PLAY_LICENSE_KEY"
                );
        }

        internal static void Stop()
        {
            GoogleIAB.unbindService();
        }

        /// <summary>
        /// Falls back to "Classic" when the stored skin is empty or no longer owned, for example
        /// after a cloud merge replaced the owned list.
        /// </summary>
        internal static string GetCurrentSkin()
        {
            string skin = State.CurrentSkin;
            if (string.IsNullOrEmpty(skin) || !OwnsSkin(skin))
            {
                skin = "Classic";
            }
            return skin;
        }

        internal static SkinInfo GetSkinInfo(string skin)
        {
            // Returns null for a name not in SkinInfos.
            return SkinInfos.Find(s => s.Name == skin);
        }

        internal static bool OwnsSkin(string skin)
        {
            // The UnlockAllSkins setting makes every skin count as owned without changing the
            // saved list.
            return EnvironmentSettings.UnlockAllSkins || State.OwnedSkins.Contains(skin);
        }

        internal static bool SetSkin(string skin)
        {
            // Returns false and leaves the state unchanged for a skin that isn't owned; otherwise
            // the choice is saved locally and to the cloud.
            if (!OwnsSkin(skin))
            {
                return false;
            }

            State.CurrentSkin = skin;
            SaveState();
            return true;
        }

        /// <summary>
        /// Runs after each successful inventory query and after a cloud-to-local merge. Product ids
        /// with no skin mapping are skipped, and the state is saved only when a skin was actually
        /// added.
        /// </summary>
        private static void UpdateOwnedSkinsFromPurchases()
        {
            if (_latestPurchases == null)
            {
                return;
            }

            bool needToSave = false;
            foreach (var purchase in _latestPurchases)
            {
                var skinName = GetSkinName(purchase.ProductId());
                if (skinName != null && !State.OwnedSkins.Contains(skinName))
                {
                    State.OwnedSkins.Add(skinName);
                    needToSave = true;
                }
            }
            if (needToSave)
            {
                SaveState();
            }
        }

        internal static int GetCoinsBalance()
        {
            return State.CoinsCurrent;
        }

        internal static int GetCoinsSpent()
        {
            return State.CoinsSpent;
        }

        /// <summary>
        /// With saveState false, the change is kept only in memory until the next SaveState;
        /// CoinsBalanceChanged fires in both cases.
        /// </summary>
        internal static void TopUpCoins(int amount, bool saveState)
        {
            State.CoinsCurrent += amount;
            if (saveState)
            {
                SaveState();
            }
            CoinsBalanceChanged?.Invoke();
        }

        internal static bool PurchaseSkinForCoins(string skin)
        {
            // Coins are moved from current to spent, so CoinsTotal stays the same. For example,
            // 250 current and 0 spent, buying Purple for 200, gives 50 current and 200 spent,
            // still 250.
            int price = GetSkinInfo(skin).CoinsPrice;
            if (State.CoinsCurrent < price)
            {
                return false;
            }

            State.CoinsCurrent -= price;
            State.CoinsSpent += price;
            // The skin is added only once, so buying an owned skin leaves the list unchanged.
            if (!State.OwnedSkins.Contains(skin))
            {
                State.OwnedSkins.Add(skin);
            }
            SaveState();
            CoinsBalanceChanged?.Invoke();
            SkinPurchased?.Invoke();
            return true;
        }

        /// <summary>
        /// Setters change the in-memory state only; the values are persisted with the next
        /// SaveState.
        /// </summary>
        internal static int LevelUnlocked
        {
            get => State.MaxLevelUnlocked;
            set => State.MaxLevelUnlocked = value;
        }

        internal static int LastLevelPlayed
        {
            get => State.LastLevelPlayed;
            set => State.LastLevelPlayed = value;
        }

        /// <summary>
        /// Gives purchases and store products the same ProductId() accessor for the lookups below.
        /// </summary>
        private static string ProductId(this GooglePurchase purchase)
        {
            return purchase.productId;
        }

        private static string ProductId(this GoogleSkuInfo product)
        {
            return product.productId;
        }

        /// <summary>
        /// SKU is null for a skin with no entry in SkinName2Sku, such as "Classic"; HasIapPrice and
        /// IapPrice are filled only by a successful inventory query.
        /// </summary>
        public class SkinInfo
        {
            public string Name;
            public string SKU;
            public int CoinsPrice;
            public bool HasIapPrice;
            public string IapPrice = "...";

            public SkinInfo(string name, int coinsPrice)
            {
                Name = name;
                SKU = GetSkinSKU(name);
                CoinsPrice = coinsPrice;
            }
        }

        /// <summary>
        /// Prices are in coins; the IAP prices come from the store at runtime.
        /// </summary>
        public static readonly List<SkinInfo> SkinInfos = new List<SkinInfo>
        {
            new SkinInfo("Classic", 0),
            new SkinInfo("Black", 100),
            new SkinInfo("Purple", 200),
            new SkinInfo("Pink", 200),
            new SkinInfo("Bloody", 400),
            new SkinInfo("Tesla", 1500)
        };

        //
        // PRIVATE MEMBERS
        //

        private static List<GooglePurchase> _latestPurchases;
        /// <summary>
        /// Null until the first successful inventory query, so the price getters return null or 0
        /// before then.
        /// </summary>
        private static List<GoogleSkuInfo> _availableIapProducts;
        /// <summary>
        /// Stops a second inventory query from starting while one is running; EndIapSync clears it
        /// on success or failure.
        /// </summary>
        private static bool _queryInventoryPending;

        private static void OnBillingSupported()
        {
            // The flag is set before listeners run, so they see purchases as enabled.
            PurchasesEnabled = true;
            PurchasesEnabledChanged?.Invoke();
            QueryInventory();
        }

        private static void OnBillingNotSupported(string error)
        {
            PurchasesEnabled = false;
            PurchasesEnabledChanged?.Invoke();
            Debug.LogWarning("Iap: billing is not supported, cause: " + error);
        }

        private static void QueryInventory()
        {
            if (!_queryInventoryPending)
            {
                _queryInventoryPending = true;
                GoogleIAB.queryInventory(SKUs);
            }
        }

        private static void QueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
        {
            _latestPurchases = purchases;
            _availableIapProducts = products;
            foreach (var product in products)
            {
                // A product with no matching SkinInfo is only logged.
                var skin = SkinInfos.Find(s => s.SKU == product.ProductId());
                if (skin != null)
                {
                    skin.HasIapPrice = true;
                    skin.IapPrice = product.price;
                }
                else
                {
                    Debug.LogWarning("Unable to find skin info for SKU " + product.ProductId());
                }
            }

            UpdateOwnedSkinsFromPurchases();
            EndIapSync();
        }

        private static void QueryInventoryFailedEvent(string error)
        {
            Debug.Log("QueryInventoryFailedEvent: " + error);
            EndIapSync();
        }

        private static void EndIapSync()
        {
            _queryInventoryPending = false;
            // Listeners are told even on failure, so a UI waiting for prices can stop waiting.
            OnProductsUpdated();
        }

        private static void PurchaseSucceededEvent(GooglePurchase purchase)
        {
            IapInProgress = false;
            // Purchases are de-duplicated by OrderId(), so the same order reported twice is stored
            // once.
            if (_latestPurchases is null)
            {
                _latestPurchases = new List<GooglePurchase>();
                _latestPurchases.Add(purchase);
            }
            else if (!_latestPurchases.Exists(p => p.OrderId() == purchase.OrderId()))
            {
                _latestPurchases.Add(purchase);
            }

            var skinName = GetSkinName(purchase.ProductId());
            // The skin is granted at once and saved locally and to the cloud, before PurchaseDone
            // fires.
            if (skinName != null && !State.OwnedSkins.Contains(skinName))
            {
                State.OwnedSkins.Add(skinName);
                SaveState();
            }

            OnPurchaseDone(purchase.productId, success: true, cancelledByUser: false, errorMessage: null);
        }

        private static void PurchaseFailedEvent(string error, int errorCode)
        {
            var errorMessage = $"[{errorCode}]: {error}";
            // These two error codes are treated as a user cancellation; any other code counts as
            // an error.
            bool cancelledByUser = (errorCode == 1 ||
                                    errorCode == -1005);
            Debug.Log("PurchaseFailedEvent " + errorMessage + ", cancelled by user: " + cancelledByUser);

            IapInProgress = false;
            // The failure event carries no product id, so the id of the purchase in progress is
            // reported.
            OnPurchaseDone(_lastProductId, success: false, cancelledByUser: cancelledByUser, errorMessage: errorMessage);
        }

        private static void OnProductsUpdated()
        {
            ProductsUpdated?.Invoke();
        }

        private static void OnPurchaseDone(string productId, bool success, bool cancelledByUser, string errorMessage)
        {
            PurchaseDone?.Invoke(productId, success, cancelledByUser, errorMessage);
        }

        /// <summary>
        /// Returns null for a null name or a name with no SKU, which makes PurchaseSkinForMoney
        /// fail at once.
        /// </summary>
        internal static string GetSkinSKU(string skinName)
        {
            if (skinName == null)
            {
                return null;
            }

            string sku;
            if (!SkinName2Sku.TryGetValue(skinName, out sku))
            {
                return null;
            }

            return sku;
        }

        /// <summary>
        /// Returns null for product ids that are not skins, which lets callers skip them.
        /// </summary>
        internal static string GetSkinName(string skinSku)
        {
            if (skinSku == null)
            {
                return null;
            }

            string skin;
            if (!Sku2SkinName.TryGetValue(skinSku, out skin))
            {
                return null;
            }

            return skin;
        }

        internal static void PurchaseSkinForMoney(string skinName)
        {
            var skinSku = GetSkinSKU(skinName);
            // The failure is reported through PurchaseDone instead of a return value, like the
            // store outcomes.
            if (skinSku == null)
            {
                OnPurchaseDone(null, success: false, cancelledByUser: false, errorMessage: "Can not find SKU for " + skinName);
                return;
            }

            PurchaseProduct(skinSku);
        }

        private static void PurchaseProduct(string productId)
        {
            // A second request while one is running doesn't reach the store and doesn't touch
            // _lastProductId.
            if (IapInProgress)
            {
                OnPurchaseDone(null, success: false, cancelledByUser: false, errorMessage: "IAP in progress");
            }
            else
            {
                // Kept for the failure event, which carries no product id.
                _lastProductId = productId;
                IapInProgress = true;
                GoogleIAB.purchaseProduct(productId);
            }
        }

        internal static string GetFormattedPrice(string productId)
        {
            // Null until prices are loaded or when the id is unknown.
            var product = _availableIapProducts?.Find(p => p.productId == productId);
            return product?.price;
        }

        internal static string GetCurrencyCode(string productId)
        {
            var product = _availableIapProducts?.Find(p => p.productId == productId);
            return product?.priceCurrencyCode;
        }

        internal static float GetPrice(string productId)
        {
            var product = _availableIapProducts?.Find(p => p.productId == productId);
            // The store gives prices in millionths of the currency unit, so 1990000 becomes 1.99;
            // an unknown product gives 0.
            return product != null ? product.priceAmountMicros / 1E6f : 0;
        }

        /// <summary>
        /// Calls to this method are compiled in only when the LOG_ENABLED symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("LOG_ENABLED")]
        private static void Log(string message)
        {
            Debug.Log(message);
        }

        /// <summary>
        /// Unlike Log, this always writes to the Unity log, with a prefix for filtering state
        /// messages.
        /// </summary>
        private static void LogSerialization(string message)
        {
            Debug.Log("IAP-STATE: " + message);
        }
    }
}
