/*
 * Connects the game to Unity IAP. The first InitBillingManager2 loads the catalog, registers each
 * product with the store and subscribes to character purchases. The store later answers through
 * OnInitialized, and only after that can prices be read and purchases or restores be made. BuyItem
 * shows the loading popup; ProcessPurchase or OnPurchaseFailed hides it again, and a completed
 * purchase is handed to billingListener by type and id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using FENLEVIA.Logic;
using FENLEVIA.Util;

namespace FENLEVIA
{
    /// <summary>
    /// Sells the products of Resources/IAPProductCatalog through the store. Product ids come from
    /// the catalog at once; prices only after the store has answered.
    /// </summary>
    public class BillingManager2 : Singleton<BillingManager2>, IStoreListener
    {
        /// <summary>
        /// Must be assigned before InitBillingManager2, which subscribes to its OnBuyedCharacter
        /// event.
        /// </summary>
        public BillingListener billingListener;

        private ProductCatalog catalog;
        private IStoreController storeController;
        private IExtensionProvider storeExtensions;

        /// <summary>
        /// Called on every shop open; only the first call asks the store.
        /// </summary>
        public void InitBillingManager2()
        {
            // A loaded catalog marks initialization as done. This keeps later shop opens from
            // subscribing twice or starting a second store initialization.
            if (catalog != null)
                return;

            catalog = ProductCatalog.LoadDefaultCatalog();
            billingListener.OnBuyedCharacter += OnBuyedCharacter;

            // Every catalog product is registered with the type the catalog gives it, so the store
            // can price and sell each of them.
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var item in catalog.allProducts)
                builder.AddProduct(item.id, item.type);

            UnityPurchasing.Initialize(this, builder);
        }

        // In catalog order, so coin packs line up with CommonSetting.coins.
        public string[] GetProductIdsByKeywords(ProductType productType, string keyword)
        {
            List<string> ids = new List<string>();
            foreach (var item in catalog.allProducts)
            {
                // Matching is by substring: the keyword "coin" selects every product of the given
                // type whose id contains "coin".
                if (item.type == productType && item.id.Contains(keyword))
                    ids.Add(item.id);
            }
            return ids.ToArray();
        }

        public string[] GetPriceByKeyword(ProductType productType, string keyword)
        {
            // Null means the store has not answered yet, so callers must wait or show no prices.
            if (storeController == null)
                return null;

            string[] ids = GetProductIdsByKeywords(productType, keyword);
            string[] prices = new string[ids.Length];
            for (int i = 0; i < ids.Length; i++)
                prices[i] = storeController.products.WithID(ids[i]).metadata.localizedPriceString;
            return prices;
        }

        public void BuyItem(string productId, ProductType productType)
        {
            Singleton<PopupManager>.Instance.ShowLoadingPopup();
            storeController.InitiatePurchase(productId);
        }

        // Each owned non-consumable comes back through ProcessPurchase.
        public void RestorePurchase()
        {
            storeExtensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => Debug.Log("[Billing] Restore done: " + result));
        }

        private void OnBuyedCharacter(CharacterType chType)
        {
            // A character already owned is neither added again nor saved again, so a repeated or
            // restored purchase leaves the list unchanged.
            if (GameDataManager2.userInfo_Cache.haveCharacterList.Contains(chType))
                return;

            GameDataManager2.userInfo_Cache.haveCharacterList.Add(chType);
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
        }

        #region IStoreListener
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // These are only stored here. Prices, BuyItem and RestorePurchase depend on them.
            storeController = controller;
            storeExtensions = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("[Billing] Init failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Singleton<PopupManager>.Instance.HideLoadingPopup();
            billingListener.OnBuyed(e.purchasedProduct.definition.type, e.purchasedProduct.definition.id);
            // Complete tells the store the purchase has been handled in full, so it is not
            // delivered again.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Singleton<PopupManager>.Instance.HideLoadingPopup();
            Debug.Log("[Billing] Purchase failed: " + product.definition.id + ", " + failureReason);
        }
        #endregion
    }
}
