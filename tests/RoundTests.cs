using System.Linq;
using Example;
using FENLEVIA;
using FENLEVIA.Logic;
using FENLEVIA.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The round: resume, the change item, the end countdown, round end, revive, unlocks and boom blocks.</summary>
    public class RoundTests
    {
        const string Full = "NNNNNNNN";

        // Full but for a 2x2 hole at the top-left.
        static readonly string[] TwoByTwoHole = { "..NNNNNN", "..NNNNNN", Full, Full, Full, Full, Full, Full };

        // Isolated single holes (no piece but the unusable single fits) and a 1x2 spot at the top-left;
        // after ## fills the spot every row and column still has a hole.
        static readonly string[] OneSpot = { "..NNN.NN", "NNN.NNNN", ".NNNNNNN", "NNNNNN.N", "N.NNNNNN", "NNNN.NNN", "NNNNNNN.", "NN.NNNNN" };

        static int Coins()
        {
            return GameDataManager2.userInfo_Cache.coin.val;
        }

        [Fact]
        public void QuitAndStartAgainContinuesTheSameBoardAndScore()
        {
            string prefs = Game.SavedRound(new[] { "........", "........", "........", "........", "........", "........", "........", "NNNNNNN." }, new[] { 0, 1, 2 });
            Driver d = Game.Play(prefs);
            // A turned piece is saved turned.
            Assert.Null(d.Tap(2));
            Assert.Null(d.Drag(1, 0, 0));
            string[] rows = Game.Rows(d);
            Assert.Equal("NN......", rows[0]);
            Assert.Equal(2, InGameData.Instance.score);
            Assert.Contains(":2 #/#/#", d.Board());

            d = Game.Play(prefs);
            Assert.Equal(rows, Game.Rows(d));
            Assert.Equal(2, InGameData.Instance.score);
            Assert.Contains(":2 #/#/#", d.Board());
        }

        [Fact]
        public void ChangeItemSwapsAPieceForOneThatFitsAndCostsCoins()
        {
            Driver d = Game.Play(Game.SavedRound(TwoByTwoHole, new[] { 10, 1, 1 }, 100));
            Assert.Null(d.Press("ChangeItemButton"));
            Assert.Null(d.Tap(0));
            d.Wait(0.5f);
            Assert.Equal(100 - SdbInstance<FENLEVIA.Sdb.CommonSetting>.Get().changeItemCost, Coins());
            Assert.DoesNotContain(" 0:10 ", d.Board());
            // The replacement lands in the only hole.
            Assert.Null(d.Drag(0, 0, 0));
            Assert.True(InGameData.Instance.score > 0);
        }

        [Fact]
        public void ChangeItemWithoutCoinsOpensTheLackOfCoinsShop()
        {
            Driver d = Game.Play(Game.SavedRound(TwoByTwoHole, new[] { 10, 1, 1 }, 0));
            Assert.Null(d.Press("ChangeItemButton"));
            d.Wait(0.5f);
            Assert.Equal(PopupType.ShopLackPopup, FENLEVIA.Util.Singleton<PopupManager>.Instance.popupStack.Peek());
            Assert.Contains(" 0:10 ", d.Board());
        }

        [Fact]
        public void ChangeItemPressedAgainCancelsWithoutCost()
        {
            Driver d = Game.Play(Game.SavedRound(TwoByTwoHole, new[] { 10, 1, 1 }, 100));
            Assert.Null(d.Press("ChangeItemButton"));
            Assert.Null(d.Press("ChangeItemButton"));
            // The tap rotates the 1x2 instead of swapping it.
            Assert.Null(d.Tap(1));
            Assert.Equal(100, Coins());
            Assert.Contains(" 1:1 #/# ", d.Board());
        }

        [Fact]
        public void ChangeItemGivesTheOnlyFittingShapeEvenWhenAnotherSlotHoldsIt()
        {
            // Only the 1x2 fits; the first slot keeps a 3x3 that is not drawable yet.
            Driver d = Game.Play(Game.SavedRound(OneSpot, new[] { 10, 10, 1 }));
            Assert.Null(d.Press("ChangeItemButton"));
            Assert.Null(d.Tap(0));
            d.Wait(0.5f);
            Assert.Contains(" 0:1 ", d.Board());
        }

        [Fact]
        public void StuckHandStartsTheCountdownAndTheItemStopsIt()
        {
            Driver d = Game.Play(Game.SavedRound(TwoByTwoHole, new[] { 10, 10, 10 }));
            EndCounter counter = Object.FindObjectOfType<EndCounter>();
            Assert.True(counter.IsPlaying);
            Assert.Contains(d.log, l => l.Contains("EndCounter"));
            Assert.Null(d.Press("ChangeItemButton"));
            Assert.Null(d.Tap(1));
            Assert.False(counter.IsPlaying);
            // The item's highlight came on for the countdown only.
            Assert.Single(d.log, l => l == "ISCOUNT: True");
            d.Wait(6);
            Assert.Equal(GameEndState.None, InGameData.Instance.gameEndState);
            Assert.DoesNotContain(d.log, l => l.Contains("GameOver"));
        }

        [Fact]
        public void ShopOpenedDuringTheCountdownPausesIt()
        {
            Driver d = Game.Play(Game.SavedRound(TwoByTwoHole, new[] { 10, 10, 10 }, 0));
            Assert.Null(d.Press("ChangeItemButton"));
            d.Wait(6);
            Assert.True(Object.FindObjectOfType<EndCounter>().IsPlaying);
            d.Back();
            d.Wait(6);
            Assert.Equal(GameEndState.TimeOut, InGameData.Instance.gameEndState);
        }

        [Fact]
        public void NoFittingPieceEndsTheRoundAndKeepsTheHighScore()
        {
            string prefs = Game.SavedRound(OneSpot, new[] { 1, 10, 10 });
            Driver d = Game.Play(prefs);
            Assert.Null(d.Drag(0, 0, 0));
            Assert.Equal(GameEndState.NoSpace, InGameData.Instance.gameEndState);
            Assert.Equal(2, GameDataManager2.userInfo_Cache.highScore.val);
            Assert.Contains(d.log, l => l.Contains("GameOver"));
            Assert.Contains("[GS] New score= 2.", d.log);
            Assert.EndsWith("not interactable", d.Press("ChangeItemButton"));

            // Kept in the saved profile; the next play starts a new round.
            d = Game.Play(prefs);
            Assert.Equal(2, GameDataManager2.userInfo_Cache.highScore.val);
            Assert.Equal(0, InGameData.Instance.score);
            Assert.All(Game.Rows(d), r => Assert.Equal("........", r));
        }

        [Fact]
        public void StuckHandWithoutItemUsesEndsAtOnceAndTheNextPlayStartsANewRound()
        {
            string prefs = Game.SavedRound(TwoByTwoHole, new[] { 10, 10, 10 });
            Game.Change<GameSituation>(DataType.GameSituation, s => { s.inGameData.leftChangeItemCount = 0; s.inGameData.currScore = 47; });
            Game.Play(prefs);
            Assert.Equal(GameEndState.NoSpace, InGameData.Instance.gameEndState);

            Driver d = Game.Play(prefs);
            Assert.Equal(Game.EmptyBoard, Game.Rows(d));
            Assert.Equal(0, InGameData.Instance.score);
            Assert.Equal(5, InGameData.Instance.CurChangeCount);
        }

        [Fact]
        public void ChangeItemDoesNothingWhenNoReplacementCanLand()
        {
            // Full but the diagonal: only the single fits, and it is never drawn as a replacement.
            string[] diagonal = Enumerable.Range(0, 8).Select(i => Full.Remove(i, 1).Insert(i, ".")).ToArray();
            Driver d = Game.Play(Game.SavedRound(diagonal, new[] { 0 }));
            Assert.Null(d.Press("ChangeItemButton"));
            Assert.Null(d.Tap(0));
            Assert.Equal(100, Coins());
            Assert.Contains(" 0:0 #", d.Board());
        }

        [Fact]
        public void ContinueAfterTheEndOpensAHoleOnce()
        {
            Driver d = Game.Play(Game.SavedRound(OneSpot, new[] { 1, 10, 10 }));
            Assert.Null(d.Drag(0, 0, 0));
            Assert.Null(d.Press("ContinueButton"));
            // The video plays ~2 s, then the hole's blocks break one by one.
            d.Wait(5);
            string[] rows = Game.Rows(d);
            int top = System.Array.FindIndex(rows, r => r.Contains("....."));
            int left = rows[top].IndexOf(".....");
            Assert.True(rows.Skip(top).Take(5).All(r => r.Substring(left, 5) == "....."), string.Join("\n", rows));

            // A 3x3 in the hole leaves no room for the other: the countdown ends the round again.
            Assert.Null(d.Drag(1, left, top));
            d.Wait(6);
            Assert.Equal(GameEndState.TimeOut, InGameData.Instance.gameEndState);
            Assert.Null(d.Press("ContinueButton"));
            d.Wait(3);
            Assert.Single(d.log, l => l.Contains("rewarded video ContinueReward"));
        }

        [Fact]
        public void ClearingEnoughLinesShowsTheUnlockPopup()
        {
            // Shapes 9 and 10 unlock together at 10 lines; 10 has not been shown yet.
            string side = ".....NNN";
            string prefs = Game.SavedRound(new[] { side, side, side, side, side, "NNNNN...", "NNNNN...", "NNNNN..." }, new[] { 10, 1, 1 });
            Game.Change<GameSituation>(DataType.GameSituation, s => s.inGameData.breakLineCount = 10);
            Game.Change<UserInfo>(DataType.UserInfo, u => u.unblockIdList.AddRange(new[] { 8, 9 }));
            Driver d = Game.Play(prefs);
            Assert.Null(d.Drag(0, 5, 5));
            d.Wait(1);
            Assert.Equal(16, InGameData.Instance.BreakLineCount);
            Assert.Equal(10, InGameData.Instance.unlockShowShapeID);
            Assert.Equal(new[] { 8, 9, 10 }, Game.Saved<UserInfo>(prefs, DataType.UserInfo).unblockIdList);
            Assert.Equal(PopupType.ShapeUnlockPopup, FENLEVIA.Util.Singleton<PopupManager>.Instance.popupStack.Peek());

            // Closed by back, its auto-close no longer runs: the shop opened next stays.
            d.Back();
            d.Wait(0.5f);
            Assert.Null(d.Press("CoinButton"));
            d.Wait(3);
            Assert.Equal(PopupType.ShopPopup, FENLEVIA.Util.Singleton<PopupManager>.Instance.popupStack.Peek());
        }

        [Fact]
        public void BoomBlockAppearsOnItsCycle()
        {
            // Three lines reach the cycle's first step; the only normal block left turns. The second,
            // new round starts the cycle over.
            for (int round = 0; round < 2; round++)
            {
                Driver d = Game.Play(Game.SavedRound(new[] { "N.......", "........", "........", "........", "........", "NNNNN...", "NNNNN...", "NNNNN..." }, new[] { 10, 1, 1 }));
                Assert.Null(d.Drag(0, 5, 5));
                d.Wait(1);
                Assert.Equal("B.......", Game.Rows(d)[0]);
            }
        }
    }
}
