using System.Collections;
using UnityEngine;
using FENLEVIA.Sdb;
using FENLEVIA.UI;
using FENLEVIA.Util;
using FENLEVIA.Tutorial;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// Runs the round: starts it from the saved game situation, saves it after every drop, counts
    /// down when the hand is stuck, ends it, revives it once, and plays the first-play tutorial.
    /// </summary>
    public class InGameController : Singleton<InGameController>
    {
        public RectTransform canvas;
        public ShapeGenerator shapeGenerator;
        public GameBoard gameBoard;
        public ChangeItem changeItem;
        public InGameButtonController buttonController;
        public EndCounter endCounter;
        public InfoToast infoToast;

        /// <summary>Change item uses a new round starts with.</summary>
        public const int changeItemMax = 5;

        private FirstPlayTutorial tutorial;
        private bool isRoundEnd;

        /// <summary>
        /// Called once by the start after data, sound and skins and before PopupManager. The
        /// generator comes first: it builds the block pools the board and the item use.
        /// </summary>
        public void InitInGameController()
        {
            shapeGenerator.PreInit();
            gameBoard.PreInit();
            changeItem.PreInit();
            endCounter.PreInit();
            infoToast.PreInit();

            gameBoard.OnCheckGetStar = OnCheckGetStar;
            Singleton<AdManager>.Instance.adListener.OnContinueReward += OnContinueReward;
            tutorial = new FirstPlayTutorial(this, gameBoard, shapeGenerator, StartRound);
        }

        /// <summary>
        /// Called when the in-game scene shows: plays the tutorial while isFirstTutorial is set,
        /// else continues the saved round (a reset one after a round end).
        /// </summary>
        public void StartRound()
        {
            if (GameDataManager2.userInfo_Cache.isFirstTutorial.val)
            {
                tutorial.StartTutorial();
                return;
            }
            isRoundEnd = false;

            var situation = GameDataManager2.gameSituation_Cache;
            // The shared table keeps each special block's next line: a new round starts it over.
            if (situation.inGameData.breakLineCount == 0)
            {
                foreach (var cycle in SdbInstance<GameSetting>.Get().specialBlockCycleDic.Values)
                {
                    cycle.nextClearedLine = 0;
                }
            }
            gameBoard.InitGameBoard(situation.boardData);
            InGameData.Instance.InitInGameData(situation.inGameData, changeItem);
            shapeGenerator.InitShapeGenerator(situation.shapeDatas, situation.blockIgnoreList);
            buttonController.SetInteratableButton(true);
            // A hand saved stuck starts its countdown again.
            gameBoard.CheckGameOver(shapeGenerator.shapeList.ToArray(), true);
        }

        /// <summary>
        /// The in-game scene's back: saves a running round and releases the board and pieces.
        /// </summary>
        public void LeaveRound()
        {
            if (gameBoard.isTutorial)
            {
                tutorial.StopTutorial();
                return;
            }
            SaveInGameData();
            endCounter.StopCounter();
            infoToast.SkipToast();
            gameBoard.Release();
            shapeGenerator.Release();
            changeItem.Release();
        }

        /// <summary>
        /// The change item's button: cancels an item in use, opens the shop when coins are short,
        /// else hands the pieces to the item, when some replacement can land.
        /// </summary>
        public void OnPressedChangeItem()
        {
            if (gameBoard.isTutorial || isRoundEnd) { return; }
            if (shapeGenerator.IsUsingItem())
            {
                changeItem.OnCancelUsingItem();
                return;
            }
            if (!changeItem.curEnable || shapeGenerator.IsShowingAnimation() || !shapeGenerator.IsHaveCanLandShapeData()) { return; }

            if (GameDataManager2.userInfo_Cache.coin.val < SdbInstance<CommonSetting>.Get().changeItemCost)
            {
                Singleton<PopupManager>.Instance.ShowPopup(PopupType.ShopLackPopup);
                return;
            }
            shapeGenerator.UseItem(changeItem);
        }

        /// <summary>
        /// The in-game scene's continue button: once per round, after it ended, a rewarded video
        /// buys a 5x5 hole.
        /// </summary>
        public void ContinueRound()
        {
            if (!isRoundEnd || InGameData.Instance.isReviveRespone) { return; }
            Singleton<AdManager>.Instance.ShowRewradVideo(RewardPlacement.ContinueReward);
        }

        public void LineClearAnim()
        {
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.LineClear);
            gameBoard.StartCoroutine(gameBoard.PlayBoardAnimation(BoardActionAni.BreakBlock));

            if (gameBoard.isTutorial || !IsNormalBlockOnBoard()) { return; }
            if (GameUtil.IsSpawnSpecialBlock(SdbInstance<GameSetting>.Get().specialBlockCycleDic[OnBlockType.BoomBlock],
                InGameData.Instance.BreakLineCount))
            {
                var pos = gameBoard.GetRandomPosByNormalBlock();
                gameBoard.ReplaceBlock(OnBlockType.BoomBlock, pos);
                gameBoard.PlayReplaceBlockAni(gameBoard.GetOnBoardBlock(OnBlockType.BoomBlock), pos);
            }
        }

        /// <summary>
        /// Writes board, pieces, ignore list and InGameData into the saved situation. During the
        /// tutorial it only counts the drop; an ended round keeps its reset save.
        /// </summary>
        public void SaveInGameData()
        {
            if (gameBoard.isTutorial)
            {
                gameBoard.tutoDragCount++;
                return;
            }
            if (isRoundEnd) { return; }
            var situation = GameDataManager2.gameSituation_Cache;
            // A copy, so that releasing the board later does not wipe the saved layout.
            situation.boardData = CopyBoard(gameBoard.GetSaveBoardData());
            situation.shapeDatas = shapeGenerator.GetSaveShapeData().ToArray();
            situation.blockIgnoreList = shapeGenerator.blockIgnoreList;
            InGameData.Instance.isCounting = endCounter.IsPlaying;
            InGameData.Instance.SaveTo(situation.inGameData);
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.GameSituation);
        }

        /// <summary>
        /// The shop pauses the end countdown while it is open.
        /// </summary>
        public void OnPauseTimer(bool isPause)
        {
            endCounter.PauseCounter(isPause);
        }

        /// <summary>
        /// isEnd false: nothing in hand fits but a replacement could, so the change item gets the
        /// end countdown (the round ends at once without uses left). isEnd true: the round ends.
        /// </summary>
        public void OnGameOver(bool isEnd)
        {
            if (gameBoard.isTutorial || isRoundEnd) { return; }
            if (isEnd || !changeItem.IsCanItemUse())
            {
                EndRound(GameEndState.NoSpace);
                return;
            }
            if (endCounter.IsPlaying) { return; }

            InGameData.Instance.isCounting = true;
            InGameData.Instance.gameEndState = GameEndState.TimeOut;
            changeItem.SetEffectButton(true);
            infoToast.Show("No space left! Change a piece.");
            endCounter.StartCounter(() => EndRound(GameEndState.TimeOut));
        }

        private void EndRound(GameEndState endState)
        {
            isRoundEnd = true;
            var inGameData = InGameData.Instance;
            inGameData.gameEndState = endState;
            endCounter.StopCounter();
            infoToast.SkipToast();
            if (shapeGenerator.IsUsingItem())
            {
                changeItem.OnCancelUsingItem();
            }
            changeItem.SetEffectButton(false);
            changeItem.OnGameEnd();

            shapeGenerator.SetCanUseShapes(false);
            gameBoard.StartCoroutine(gameBoard.DisableAllBlock(0.05f, 0.3f));
            shapeGenerator.StartCoroutine(shapeGenerator.DisableAllBlock(0.3f));

            var userInfo = GameDataManager2.userInfo_Cache;
            if (inGameData.score > userInfo.highScore.val)
            {
                userInfo.highScore.val = inGameData.score;
                Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
                Singleton<SoundManager>.Instance.PlayEffect(EffectSound.GameOverHighScore);
            }
            else
            {
                Singleton<SoundManager>.Instance.PlayEffect(EffectSound.GameOver);
            }
            Singleton<GameServiceManager>.Instance.ReportHighScore(userInfo.highScore.val);

            // The next play starts a new round; a revive saves the round again on its next drop.
            GameDataManager2.gameSituation_Cache.ResetGameSituation(changeItemMax);
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.GameSituation);
            buttonController.SetInteratableButton(false);
        }

        private void OnContinueReward()
        {
            isRoundEnd = false;
            InGameData.Instance.isReviveRespone = true;
            InGameData.Instance.gameEndState = GameEndState.None;

            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.ReviveBoard);
            gameBoard.ReviveBoard();
            // The blocks greyed at the round end come back, the hole's ones are gone already.
            var boardData = gameBoard.GetSaveBoardData();
            for (int y = 0; y < boardData.GetLength(1); y++)
            {
                for (int x = 0; x < boardData.GetLength(0); x++)
                {
                    var block = gameBoard.GetBlockByOnBoard(new IntVec2(x, y));
                    if (block != null) { block.ActivateBlock(true, 0.3f); }
                }
            }

            for (int i = 0; i < shapeGenerator.shapeList.Count; i++)
            {
                shapeGenerator.shapeList[i].SetActivate(true, 0.3f);
            }
            shapeGenerator.SetCanUseShapes(true);
            changeItem.InitChangeItem(InGameData.Instance.CurChangeCount);
            buttonController.SetInteratableButton(true);
            gameBoard.CheckGameOver(shapeGenerator.shapeList.ToArray(), true);
        }

        private void OnCheckGetStar(int starCount)
        {
            GameDataManager2.userInfo_Cache.star.val += starCount;
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.GetStar);
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
        }

        private bool IsNormalBlockOnBoard()
        {
            var boardData = gameBoard.GetSaveBoardData();
            foreach (var blockData in boardData)
            {
                if (blockData.onBlockType == OnBlockType.NormalBlock) { return true; }
            }
            return false;
        }

        private SaveBlockData[,] CopyBoard(SaveBlockData[,] source)
        {
            var copy = new SaveBlockData[source.GetLength(0), source.GetLength(1)];
            for (int y = 0; y < source.GetLength(1); y++)
            {
                for (int x = 0; x < source.GetLength(0); x++)
                {
                    copy[x, y] = new SaveBlockData();
                    copy[x, y].onBlockType = source[x, y].onBlockType;
                    copy[x, y].shapeID = source[x, y].shapeID;
                }
            }
            return copy;
        }
    }
}
