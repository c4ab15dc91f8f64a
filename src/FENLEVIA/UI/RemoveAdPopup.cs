using UnityEngine.Purchasing;
using FENLEVIA.Base;
using FENLEVIA.Util;

namespace FENLEVIA.UI
{
    /// <summary>
    /// Asks before the remove-ad purchase; ShopPopup closes it once the purchase is done.
    /// </summary>
    public class RemoveAdPopup : PopupBase
    {
        public void OnPressedBuyButton()
        {
            // The NonConsumable product found by the "remove" keyword, as ShopPopup finds it.
            string[] removeAdProduct = Singleton<BillingManager2>.Instance.GetProductIdsByKeywords(ProductType.NonConsumable, "remove");
            Singleton<BillingManager2>.Instance.BuyItem(removeAdProduct[0], ProductType.NonConsumable);
        }
    }
}
