/*
 * Tests the shop popup by driving the running game through a Driver that presses named buttons and
 * advances simulated time. Each test checks the driver's log, the shop cells on screen, the cached
 * user info and the user info saved to prefs. Press returns null when it succeeds and a message
 * when it fails, so tests wrap it in Assert.Null. The static FakeStore fields (takesPayment,
 * owned) are set by some tests and reset in finally blocks so later tests start with an unpaid
 * store that owns nothing. A fresh prefs profile starts with 100 coins, and the expected totals
 * are built on that.
 */
using System.Collections.Generic;
using System.Linq;
using AdNetwork;
using Example;
using FENLEVIA;
using FENLEVIA.Sdb;
using FENLEVIA.UI;
using FENLEVIA.Util;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Expected rewards and pack sizes are read from the CommonSetting data, so the assertions
        /// follow the data instead of fixed numbers.
        /// </summary>
        static CommonSetting Setting { get { return SdbInstance<CommonSetting>.Get(); } }

        /// <summary>Title, then the shop. The buy buttons are BuyButton0 (free coins), 1 (remove ads), 2.. (coin packs).</summary>
        static Driver OpenShop(string prefs = null, string platform = null)
        {
            Driver d = Game.Start(prefs, platform: platform);
            Assert.Null(d.Press("ShopButton"));
            // Lets the shop popup open before the cells are read.
            d.Wait(1);
            return d;
        }

        /// <summary>The shown cells from the top: product text and price.</summary>
        static string[] Cells()
        {
            // Inactive cells, such as a removed Remove Ads cell, are left out. Sorting by
            // descending local y lists the cells from the top of the screen down.
            return Object.FindObjectsOfType<ShopCell>().Where(c => c.gameObject.activeInHierarchy)
                .OrderByDescending(c => c.transform.localPosition.y)
                .Select(c => Text(c, "ProductText") + " | " + Text(c, "PriceText"))
                .ToArray();
        }

        static string Text(ShopCell cell, string name)
        {
            // includeInactive is true, so a hidden label is still found. First throws if the cell
            // has no child with that name.
            return cell.GetComponentsInChildren<Text>(true).First(t => t.name == name).text;
        }

        /// <summary>Presses a buy button while the store takes payment.</summary>
        static void PressPaid(Driver d, string name)
        {
            // takesPayment is static, so the finally block clears it even when the press assertion
            // fails; otherwise later tests would be paid.
            FakeStore.takesPayment = true;
            try
            {
                Assert.Null(d.Press(name));
                d.Wait(1);
            }
            finally
            {
                FakeStore.takesPayment = false;
            }
        }

        static string CoinText(string area = "TitleCoinArea")
        {
            // The label object is named after its area with "Text" appended; by default this is
            // the title screen's coin area.
            return GameObject.Find(area + "Text").GetComponent<Text>().text;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ShopOpensWithFreeCoinRemoveAdAndPricedCoinPacksInOrder(bool fromGame)
        {
            Driver d;
            // true opens the shop from the in-round coin button instead of the title screen; both
            // paths must list the same cells.
            if (fromGame)
            {
                d = Game.StartRound();
                Assert.Null(d.Press("CoinButton"));
                d.Wait(1);
            }
            else
            {
                d = OpenShop();
            }

            Assert.Contains("SHOW PopUP: ShopPopup", d.log);
            int[] coins = Setting.coins;
            // Expected order from the top: the free video reward, Remove Ads, then packs coins[0]
            // to coins[3] at rising prices.
            Assert.Equal(new[]
            {
                "Free " + Setting.adReward + " Coins | Watch",
                "Remove Ads | $2.99",
                coins[0] + " Coins | $0.99",
                coins[1] + " Coins | $1.99",
                coins[2] + " Coins | $4.99",
                coins[3] + " Coins | $9.99",
            }, Cells());
        }

        [Fact]
        public void FreeCoinVideoAddsAdRewardCountsUpAndSaves()
        {
            string prefs = Game.NewPrefs();
            Driver d = OpenShop(prefs);
            Assert.Null(d.Press("BuyButton0"));
            Assert.Contains("[ads] rewarded video CoinReward", d.log);

            var shown = new List<int>();
            // 180 steps of 1/60 s cover 3 s. Only changes of the shown number are recorded, so the
            // list holds each distinct value of the count-up.
            for (int i = 0; i < 180; i++)
            {
                d.Wait(1 / 60f);
                int v = int.Parse(CoinText());
                if (shown.Count == 0 || shown[^1] != v) { shown.Add(v); }
            }

            int end = 100 + Setting.adReward;
            Assert.Equal(100, shown[0]);
            Assert.Equal(end, shown[^1]);
            // More than two distinct values (start, end and at least one in between) shows that
            // the number counted up instead of jumping.
            Assert.True(shown.Count > 2, "no count-up: " + string.Join(",", shown));
            // Equality with the sorted list shows that the shown number never went down.
            Assert.Equal(shown.OrderBy(v => v), shown);
            // Checked both in the in-memory cache and in the saved prefs, so the reward is kept
            // across a restart.
            Assert.Equal(end, GameDataManager2.userInfo_Cache.coin.val);
            Assert.Equal(end, Game.Saved<UserInfo>(prefs, DataType.UserInfo).coin.val);
        }

        [Fact]
        public void FreeCoinButtonIsOffWhileVideoPlaysAndBackOnceNextLoads()
        {
            Driver d = OpenShop();
            Assert.Null(d.Press("BuyButton0"));
            // While the video plays, a second press is refused with this message instead of null.
            Assert.Equal("press BuyButton0: not interactable", d.Press("BuyButton0"));
            // The video plays 2 s, the next loads in 1 s.
            d.Wait(3.5f);
            // After 3.5 s the video has ended and the next one has loaded, so the button works
            // again and a second video is requested.
            Assert.Null(d.Press("BuyButton0"));
            Assert.Equal(2, d.log.Count(l => l == "[ads] rewarded video CoinReward"));
        }

        [Fact]
        public void CoinPackPurchaseFailsUnpaidAndKeepsCoins()
        {
            string prefs = Game.NewPrefs();
            Driver d = OpenShop(prefs);
            // takesPayment is still false, so this first coin pack (coin_pack_1 in the log) is
            // declined.
            Assert.Null(d.Press("BuyButton2"));
            d.Wait(0.5f);

            Assert.Contains("[Billing] Purchase failed: coin_pack_1, PaymentDeclined", d.log);
            Assert.Contains("HIDE POPUP", d.log);
            // The balance stays at the starting 100 in the cache, on screen and in prefs.
            Assert.Equal(100, GameDataManager2.userInfo_Cache.coin.val);
            Assert.Equal("100", CoinText());
            Assert.Equal(100, Game.Saved<UserInfo>(prefs, DataType.UserInfo).coin.val);
        }

        [Fact]
        public void PaidCoinPackAddsItsCoinsAndSaves()
        {
            string prefs = Game.NewPrefs();
            Driver d = OpenShop(prefs);
            // The last pack: coin_pack_4 gives coins[3].
            PressPaid(d, "BuyButton5");

            // BuyButton5 is the last of four packs after buttons 0 and 1, so it adds coins[3] to
            // the starting 100.
            int end = 100 + Setting.coins[3];
            Assert.Equal(end, GameDataManager2.userInfo_Cache.coin.val);
            Assert.Equal(end.ToString(), CoinText());
            Assert.Equal(end, Game.Saved<UserInfo>(prefs, DataType.UserInfo).coin.val);
            Assert.Contains("HIDE POPUP", d.log);
        }

        [Fact]
        public void RestoredRemoveAdHidesBannerAndRemovesRemoveAdCell()
        {
            string prefs = Game.NewPrefs();
            // Seeds what the store reports as owned; the finally block clears it so other tests
            // start with nothing owned.
            FakeStore.owned.Add("remove_ad");
            FakeStore.owned.Add("buy_char_dog");
            try
            {
                // iOS, because the restore button only responds there, as the platform test below
                // checks.
                Driver d = OpenShop(prefs, "iOS");
                Assert.True(Banner.IsShowing);
                Assert.Null(d.Press("RestoreButton"));
                d.Wait(0.5f);

                Assert.False(Banner.IsShowing);
                Assert.Contains("[ads] banner hidden", d.log);
                string[] cells = Cells();
                // Five cells: the six shop rows minus Remove Ads.
                Assert.Equal(5, cells.Length);
                Assert.DoesNotContain(cells, c => c.StartsWith("Remove Ads"));
                Assert.StartsWith("Free ", cells[0]);
                Assert.True(Game.Saved<UserInfo>(prefs, DataType.UserInfo).isRemoveAd.val);
                // A restored character is owned and saved too.
                Assert.Contains(FENLEVIA.Logic.CharacterType.Dog, Game.Saved<UserInfo>(prefs, DataType.UserInfo).haveCharacterList);

                // No banner on the next start either.
                Game.Start(prefs);
                // A fresh start with the same prefs reads the saved isRemoveAd flag, so the banner
                // stays hidden.
                Assert.False(Banner.IsShowing);
            }
            finally
            {
                FakeStore.owned.Clear();
            }
        }

        [Theory]
        [InlineData("iOS", true)]
        [InlineData("Android", false)]
        public void RestoreButtonShowsOnlyOnIPhone(string platform, bool shown)
        {
            Driver d = OpenShop(platform: platform);
            // Press returns null only when the restore button can be pressed on that platform.
            Assert.Equal(shown, d.Press("RestoreButton") == null);
        }

        [Fact]
        public void PaidRemoveAdFromItsConfirmationPopupHidesBannerAndRemovesCell()
        {
            string prefs = Game.NewPrefs();
            Driver d = OpenShop(prefs);
            Assert.Null(d.Press("BuyButton1"));
            d.Wait(1);
            // popupStack lists the top popup first: the confirmation popup lies over the shop.
            Assert.Equal(new[] { PopupType.RemoveAdPopup, PopupType.ShopPopup }, PopupManager.Instance.popupStack);
            PressPaid(d, "RemoveAdBuyButton");

            Assert.True(Game.Saved<UserInfo>(prefs, DataType.UserInfo).isRemoveAd.val);
            Assert.False(Banner.IsShowing);
            Assert.DoesNotContain(Cells(), c => c.StartsWith("Remove Ads"));
            // Buying closes the confirmation popup and leaves the shop open.
            Assert.Equal(new[] { PopupType.ShopPopup }, PopupManager.Instance.popupStack);
        }
    }
}
