/*
 * Shop popup that builds its rows once and lays them out again each time it opens. PreInit reads
 * the coin and remove-ad product ids from BillingManager2, sizes the popup to the row count,
 * spawns a watch-ad cell, then a remove-ad cell unless ads are already removed, then one cell per
 * coin product, and subscribes to purchase events. Init pauses the game timer, retries price
 * loading until it succeeds, refreshes the free-coin button, reflows rows and raises the coin
 * display above the popup. Release undoes the timer pause and the coin display move. Purchase
 * callbacks update the cached user data, save it, and refresh the layout or the coin display.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;

using FENLEVIA.Base;
using FENLEVIA.Logic;
using FENLEVIA.Util;
using FENLEVIA.Sdb;

namespace FENLEVIA.UI
{
    public class ShopPopup : PopupBase, ILoadContentPopup, ITitleEditablePopup
    {
        [SerializeField] private ShopCell shopCellPrefab;
        [SerializeField] private Localize shopTitleLocal;
        /// <summary>
        /// Vertical step between rows. It is also added to the popup height once per row.
        /// </summary>
        [SerializeField] private float eachSizeY;
        [SerializeField] private GameObject iosRestoreButton;
        
        //상품 값
        private string[] coinProducts;
        private string[] removeAdProduct;
        //팝업 기본 사이즈
        private RectTransform rectTrs;
        private Vector2 oriPopupSize;
        //팝업 값 초기 값
        private float spawnPosY;
        //자식들
        private ShopCell watchAdCell;
        private ShopCell removeAdCell;
        private ShopCell[] coinCells;
        //다른 컴포넌트
        private bool isLoadAllProduct;
        private CommonSetting commonSetting;
        private CoinArea curCoinArea;

        private bool isPreInitDone;
        private bool isRestoreButtonVisible;
        private float shopContentSizeY;

        //로컬에서 코인 확인하고 보여주고 에니메이션 주기
        private Coroutine delayChangeRoutine;

        public override void PreInit()
        {
            base.PreInit();

            rectTrs = GetComponent<RectTransform>();
            oriPopupSize = rectTrs.sizeDelta;

            isLoadAllProduct = false;
            // The restore button shows only on iPhone. Elsewhere the popup height is reduced by
            // 100.
            isRestoreButtonVisible = Application.platform == RuntimePlatform.IPhonePlayer;

            bool isRemoveAd = GameDataManager2.userInfo_Cache.isRemoveAd.val;
            commonSetting = SdbInstance<CommonSetting>.Get();

            coinProducts = Singleton<BillingManager2>.Instance.GetProductIdsByKeywords(ProductType.Consumable, "coin");
            removeAdProduct = Singleton<BillingManager2>.Instance.GetProductIdsByKeywords(ProductType.NonConsumable, "remove");

            // The extra 1 counts the watch-ad cell. For example, 4 coin products, 1 remove product
            // and ads not removed give 6 rows, so the height is the original height plus 6 ×
            // eachSizeY, minus 100 when not on iPhone.
            int totalCellCount = coinProducts.Length + (isRemoveAd ? 0 : removeAdProduct.Length) + 1;
            //cell 간 사이즈
            spawnPosY = -240f;
            //팝업 사이즈 결정!
            rectTrs.sizeDelta = new Vector2(oriPopupSize.x, oriPopupSize.y + (eachSizeY * totalCellCount) + (isRestoreButtonVisible ? 0 : -100));

            //두가지는 리무브 광고에 영향을 받고 하나는 영향을 안 받는다!
            watchAdCell = InitCell(ShopCellType.FreeCoin, ScriptLocalization.freeCoin.Replace("XX", commonSetting.adReward.ToString()), ScriptLocalization.watch);

            // The remove-ad cell is built only while ads are not removed and takes the first
            // remove product, so at that point at least one remove product is required.
            if (!isRemoveAd)
            {
                removeAdCell = InitCell(ShopCellType.AdRemove, ScriptLocalization.removeAdTitle, string.Empty, removeAdProduct[0]);
            }

            //다른건데... 광고지우는거랑 관계가 있음...
            coinCells = new ShopCell[coinProducts.Length];
            Debug.Log("[JK] COIN product Len: " + coinProducts.Length);
            // commonSetting.coins is indexed in step with coinProducts. The last two products
            // become ManyCoin cells: with 4 products, indices 0 and 1 are Coin and 2 and 3 are
            // ManyCoin. With 1 product that one is ManyCoin.
            for(int i = 0; i < coinProducts.Length; i++)
            {
                string localCoinValue = ScriptLocalization.coin.Replace("XX", commonSetting.coins[i].ToString());
                if (i < coinProducts.Length - 2)
                {
                    coinCells[i] = InitCell(ShopCellType.Coin, localCoinValue, string.Empty, coinProducts[i]);
                }
                else
                {
                    coinCells[i] = InitCell(ShopCellType.ManyCoin, localCoinValue, string.Empty, coinProducts[i]);
                }
                    
            }

            iosRestoreButton.SetActive(isRestoreButtonVisible);
            // UpdateProducts does nothing until this flag is set, since it reads the cells and
            // arrays built above.
            isPreInitDone = true;

            // Subscribed in PreInit. Release does not remove these handlers.
            Singleton<BillingManager2>.Instance.billingListener.OnBuyedCoin += OnBuyedCoin;
            Singleton<BillingManager2>.Instance.billingListener.OnBuyedRemoveAd += OnBuyedRemoveAd;
        }

        /// <summary>
        /// Spawns the cell under this popup at spawnPosY and then moves spawnPosY down one step, so
        /// rows stack in call order starting at -240.
        /// </summary>
        private ShopCell InitCell(ShopCellType shopCellType, string productName, string price, string productID = null)
        {
            ShopCell spwanShop = Instantiate(shopCellPrefab, transform, false);
            spwanShop.PreInitShopCell(shopCellType, productName, price, productID);
            spwanShop.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, spawnPosY);

            spawnPosY -= eachSizeY;
            
            return spwanShop;
        }

        public override void Init()
        {
            base.Init();

            //비로소 구매가 잘될때만 보여줌
            Singleton<BillingManager2>.Instance.InitBillingManager2();
            // The in-game timer stays paused while the shop is open and resumes in Release.
            Singleton<InGameController>.Instance.OnPauseTimer(true);

            // Prices are retried on each Init until a LoadProducts call receives both price
            // arrays.
            if (!isLoadAllProduct)
            {
                LoadProducts();
            }

            // The free-coin button state is refreshed on every open.
            watchAdCell.CheckFreeCoinButton();

            // Reflows the rows and drops the remove-ad cell if ads were removed since the last
            // layout.
            UpdateProducts();

            curCoinArea = Singleton<GameSceneManager>.Instance.GetCurrSceneCoinArea();
            // The coin display is moved in front of the popup here and returned to its parent in
            // Release.
            curCoinArea.SetFrontPopup(Singleton<PopupManager>.Instance.coinPopupTrs, Singleton<GameSceneManager>.Instance.currSceneType);
        }

        public override void Release()
        {
            base.Release();

            Singleton<InGameController>.Instance.OnPauseTimer(false);

            curCoinArea.ReturnParent();
        }

        //로딩되다는 값을 가진 상품들이 Load가 되었을 때 Text 수정하기!
        private void LoadProducts()
        {
            //스토어 리소스 가져오기
            string[] removeAdPrice = Singleton<BillingManager2>.Instance.GetPriceByKeyword(ProductType.NonConsumable, "remove_ad");
            string[] coinsPrice = Singleton<BillingManager2>.Instance.GetPriceByKeyword(ProductType.Consumable, "coin");

            // If either array is missing, isLoadAllProduct stays false so the next Init tries
            // again, and the cells keep their current price text.
            if (removeAdPrice == null || coinsPrice == null)
            {
                isLoadAllProduct = false;
                return;
            }

            isLoadAllProduct = true;

            //value 아직 못받아왔으면 배열을 못받아왔으면, 로컬로딩으로 나왔으면, null일 수 있음!
            //그러니까... 모든 액션이 완료되었는지 체크하는 값이 필요함, 하나라도 로딩 안되었으면, 모든 Load를 다시 불러 모든 String 변경
            if (removeAdCell != null)
            {
                removeAdCell.SetPrice(removeAdPrice[0]);
            }

            // coinsPrice is read per coin product, in the same order as coinProducts, so it needs
            // at least as many entries.
            for (int i = 0; i < coinProducts.Length; i++)
                coinCells[i].SetPrice(coinsPrice[i]);
        }

        //상품에 대해서 업데이트를 하는 것!
        public void UpdateProducts()
        {
            if (!isPreInitDone)
            {
                return;
            }

            //광고가 지워졌는지 안 지워졌는지에 따라...
            //팝업 사이즈.... 그리고 셀을 지운다...
            bool isRemoveAd = GameDataManager2.userInfo_Cache.isRemoveAd.val;

            // Same height formula as PreInit. For example, after ads are removed, 4 coin products
            // give 5 rows.
            int totalCellCount = coinProducts.Length + (isRemoveAd ? 0 : removeAdProduct.Length) + 1;
            rectTrs.sizeDelta = new Vector2(oriPopupSize.x, oriPopupSize.y + (eachSizeY * totalCellCount) + (isRestoreButtonVisible ? 0 : -100) );
            // Layout restarts at the top in the order watch-ad, remove-ad, coins, so a removed
            // remove-ad cell closes its gap.
            spawnPosY = -240f;

            if (watchAdCell != null)
            {
                SetPositionCell(watchAdCell);       //광고 시청하기!
            }

            if (removeAdCell != null)
            {
                if (!isRemoveAd)
                {
                    SetPositionCell(removeAdCell);
                }
                else
                {
                    // Once ads are removed, the cell is destroyed and set to null, so later
                    // layouts skip it.
                    DestroyObject(removeAdCell.gameObject);
                    removeAdCell = null;
                }
            }

            if (coinCells != null)
            {
                for(int i = 0; i < coinProducts.Length; i++)
                {
                    SetPositionCell(coinCells[i]);
                }
            }
        }

        private void SetPositionCell(ShopCell cell)
        {
            cell.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, spawnPosY);

            spawnPosY -= eachSizeY;
        }

        /// <summary>
        /// There is no content to wait for, so the enumerator ends at once.
        /// </summary>
        public IEnumerator WaitforContent()
        {
            yield break;
        }

        /// <summary>
        /// Chooses the title term and font by the popup type the shop was opened as. Other types
        /// leave the title as it is.
        /// </summary>
        public void SetTitle(PopupType popupType)
        {
            switch (popupType)
            {
                case PopupType.ShopPopup:
                    shopTitleLocal.SetTerm("storeTitle", "PopupTitleFont");
                    break;
                case PopupType.ShopLackPopup:
                    shopTitleLocal.SetTerm("lackCoinTitle", "ExtraBoldText");
                    break;
            }
        }

        public void OnPressedRestroeButton()
        {
            Singleton<BillingManager2>.Instance.RestorePurchase();
        }

        #region BuyedCoinEvent
        public void OnBuyedRemoveAd()
        {
            Debug.Log("[JK] On Buyed RemoveAD!!, " + GameDataManager2.userInfo_Cache.isRemoveAd.val);

            //본 함수를 두번 이상 호출하지 않도록 방어코드
            if (GameDataManager2.userInfo_Cache.isRemoveAd.val == true)
                return;

            // Set before UpdateProducts so the new layout and height drop the remove-ad cell.
            GameDataManager2.userInfo_Cache.isRemoveAd.val = true;

            Singleton<AdManager>.Instance.ShowBanner(false);
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);

            UpdateProducts();

            // The remove-ad popup is dismissed only if it is on PopupManager's stack.
            if (Singleton<PopupManager>.Instance.popupStack.Contains(PopupType.RemoveAdPopup))
                Singleton<PopupManager>.Instance.PopHidePopup();
        }
   
        private void OnBuyedCoin(int idx)
        {
            // idx indexes commonSetting.coins. The display is given the sum computed from the
            // value read before the cache is raised, so both match: 100 held plus 500 bought shows
            // 600 and stores 600.
            int curCoin = GameDataManager2.userInfo_Cache.coin.val;
            int addCoin = commonSetting.coins[idx];

            Debug.Log("CUR COIN : " + curCoin + ", ADD COIN : " + addCoin);

            //이건 리워드 보상에서 보여지는 것 그러니까 보여지는 것만 변화를 시키면 됨 함수 체인지를 시켜야 됨!
            curCoinArea.ChangeGoodsValue(curCoin + addCoin, GoodsChangeType.OncePunchScale, 0.4f);

            GameDataManager2.userInfo_Cache.coin.val += addCoin;

            //저장하기
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
        }

        /// <summary>
        /// Waits at least delay seconds by adding up frame deltas, then shows coinVal with the same
        /// punch animation.
        /// </summary>
        private IEnumerator DelayChangeValue(int coinVal, float delay)
        {
            float curTime = 0f;
            while (curTime < delay)
            {
                curTime += Time.deltaTime;
                yield return null;
            }

            curCoinArea.ChangeGoodsValue(coinVal, GoodsChangeType.OncePunchScale, 0.4f);
        }
        #endregion
    }
}
