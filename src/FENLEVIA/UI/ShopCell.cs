/*
 * One purchasable row in the shop. PreInitShopCell fills in the name and price and picks the icon
 * and colors by ShopCellType. For the free-coin type it also stores the disabled colors and
 * subscribes to AdManager's reward events. A buy press is ignored while the price reads "unknown".
 * Otherwise it starts an in-app purchase, opens the remove-ad popup, or shows a reward video. For
 * the free-coin cell, SetFreeCoinEnable uses isVideoAvailablity and the placement's cap to decide
 * whether the button is colored and interactable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using FENLEVIA.Sdb;

namespace FENLEVIA.UI
{
    /// <summary>
    /// Inspector pair of theme color and icon for one cell type. The color tints the product text
    /// and, for some types, the buy button.
    /// </summary>
    [Serializable]
    public class StoreSource
    {
        public Color themeColor;
        public Sprite iconSource;
    }

    public class ShopCell : Base.MPObject
    {
        [SerializeField] private Image iconImage;
        [SerializeField] private Image buttonImage;
        [SerializeField] private Button button;
        [SerializeField] private Text productText;
        [SerializeField] private Text priceText;
        [SerializeField] private Localize priceLocalize;
       
        //변경한 색상들
        Color disableButtonColor;
        /// <summary>
        /// Both disabled colors are loaded only for FreeCoin cells, the only type that reaches
        /// SetFreeCoinEnable through its events.
        /// </summary>
        Color disableTextColor;

        //지금 저장하고 있따가 Play할 때 버튼 컬러를 회색으로 만들어야 됨!
        bool isVideoAvailablity;
        bool isVideoMaximum;
        
        [SerializeField] StoreSource freeCoinSrc;
        [SerializeField] StoreSource removeAdSrc;
        [SerializeField] StoreSource coinSrc;
        [SerializeField] Sprite manyCoinSprite;
        
        private ShopCellType myCellType;
        private string productId;

        /// <summary>
        /// Call this once right after instantiation and before the other members, since it runs
        /// PreInit and sets the myCellType that every handler checks.
        /// </summary>
        public void PreInitShopCell(ShopCellType cellType, string productName, string price, string productId)
        {
            PreInit();
            
            priceLocalize.SecondaryTerm = "ExtraBoldText";
            productText.text = productName;
            this.productId = productId;

            // An empty or null price becomes the literal "unknown", which OnPressedBuyButton
            // treats as a price that has not loaded.
            if (string.IsNullOrEmpty(price))
                priceText.text = "unknown";
            else
                priceText.text = price;

            switch (cellType)
            {
                case ShopCellType.FreeCoin:
                    disableButtonColor = SdbInstance<CommonSetting>.Get().adDisableButtonColor;
                    disableTextColor = SdbInstance<CommonSetting>.Get().adDisableTextColor;

                    SetShopCell(freeCoinSrc.iconSource, freeCoinSrc.themeColor, freeCoinSrc.themeColor);
                    // Only FreeCoin cells subscribe. The handlers still return early for any other
                    // type.
                    Util.Singleton<AdManager>.Instance.adListener.OnRewardCoin += OnRewardCoinEvent;
                    Util.Singleton<AdManager>.Instance.adListener.OnChangedRewardAvailablity += OnChangeRewardVideoAvailablity;
                    break;
                case ShopCellType.AdRemove:
                    productText.fontSize = 48;
                    // AdRemove keeps its own theme for the text but uses the coin theme for the
                    // buy button.
                    SetShopCell(removeAdSrc.iconSource, removeAdSrc.themeColor, coinSrc.themeColor);
                    break;
                case ShopCellType.Coin:
                    productText.fontSize = 48;
                    SetShopCell(coinSrc.iconSource, coinSrc.themeColor, coinSrc.themeColor);
                    break;
                case ShopCellType.ManyCoin:
                    productText.fontSize = 48;
                    // ManyCoin differs from Coin only in its icon sprite.
                    SetShopCell(manyCoinSprite, coinSrc.themeColor, coinSrc.themeColor);
                    break;
            }

            myCellType = cellType;
        }

        //Ready API 연동 없이 바로 Play를 가능하게 만들기 위함
        public void CheckFreeCoinButton()
        {
            // Re-evaluates the button from the stored availability and AdManager's cap, without
            // waiting for an availability event.
            OnRewardCoinEvent();
        }

        private void SetShopCell(Sprite iconSource, Color productColor, Color buyButtonColor)
        {
            iconImage.sprite = iconSource;
            productText.color = productColor;
            buttonImage.color = buyButtonColor;
        }

        private void SetButtonColor(Color buttonBg, Color textColor)
        {
            buttonImage.color = buttonBg;
            priceText.color = textColor;
        }

        public void OnPressedBuyButton()
        {
            //API가 제대로 호출되지 않으면 가격을 못받아온 상태이니 버튼 터치하지 않기!
            if (priceText.text == "unknown")
                return;

            // Coin and ManyCoin buy their productId as a consumable. AdRemove opens RemoveAdPopup
            // instead of buying here, and FreeCoin shows the coin reward video.
            switch (myCellType)
            {
                case ShopCellType.ManyCoin:
                case ShopCellType.Coin:
                    Debug.Log("[JK] Buy Coin!!:" + productId);
                    Util.Singleton<BillingManager2>.Instance.BuyItem(productId, UnityEngine.Purchasing.ProductType.Consumable);
                    break;
                case ShopCellType.AdRemove:
                    Util.Singleton<PopupManager>.Instance.ShowPopup(PopupType.RemoveAdPopup, false);
                    break;
                case ShopCellType.FreeCoin:
                    Util.Singleton<AdManager>.Instance.ShowRewradVideo(RewardPlacement.CoinReward);
                    break;
            }
        }

        /// <summary>
        /// Follows the same "unknown" rule as PreInitShopCell, so a price that loads later makes
        /// the button usable.
        /// </summary>
        public void SetPrice(string price)
        {
            if (string.IsNullOrEmpty(price))
                priceText.text = "unknown";
            else
                priceText.text = price;
        }

        public void OnChangeRewardVideoAvailablity(bool available)
        {
            //비디오 광고가 변경되었다니 이 쳅택을 이 셀이 Play Button일 수도 있지!
            if (myCellType != ShopCellType.FreeCoin)
                return;

            // A true availability still ends up false when the CoinReward placement is capped:
            // available=true with IsCapped=true stores false.
            isVideoAvailablity = available;

            if (available)
            {
                isVideoAvailablity = !Util.Singleton<AdManager>.Instance.IsCapped(RewardPlacement.CoinReward);
            }

            SetFreeCoinEnable();
        }

        public void OnRewardCoinEvent()
        {
            //광고 보기!
            if (myCellType != ShopCellType.FreeCoin)
                return;

            SetFreeCoinEnable();
        }

        public void SetFreeCoinEnable()
        {
            Debug.Log("[JK] SET FREE COIN ENABLE!: " + isVideoAvailablity + ", " + isVideoMaximum);

            // The cap is checked again here because OnRewardCoinEvent reaches this without
            // refreshing isVideoAvailablity.
            if (isVideoAvailablity && (Util.Singleton<AdManager>.Instance.IsCapped(RewardPlacement.CoinReward) == false))
            {
                SetButtonColor(freeCoinSrc.themeColor, Color.white);

                button.interactable = true;
            }
            else
            {
                // The disabled look uses the colors from CommonSetting that were stored in
                // PreInitShopCell.
                SetButtonColor(disableButtonColor, disableTextColor);

                button.interactable = false;
            }
        }
    }
}
