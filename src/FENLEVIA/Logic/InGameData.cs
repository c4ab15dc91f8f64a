using System;
using FENLEVIA.Sdb;
using FENLEVIA.Util;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// The running round's score and counters; SaveInGameData is its saved form.
    /// </summary>
    public class InGameData
    {
        public static InGameData Instance = new InGameData();

        public int score;
        public bool isCounting;
        public bool isCounted;
        public bool isReviveRespone;
        public bool isBoomBlock;
        public GameEndState gameEndState;
        public int currTutoRotateCnt;
        public int unlockShowShapeID;

        public Action<int> OnNotifyChangedBreakLine = delegate { };
        public Action OnNotifyChangedChangeCount = delegate { };

        public int CurChangeCount { get; set; }

        private int breakLineCount;
        public int BreakLineCount
        {
            get { return breakLineCount; }
            set
            {
                breakLineCount = value;
                OnNotifyChangedBreakLine(value);
                CheckUnlockShape(value);
            }
        }

        /// <summary>
        /// Loads the saved round and, as ChangeItem asks, hands it the uses left.
        /// </summary>
        public void InitInGameData(SaveInGameData data, ChangeItem changeItem)
        {
            score = data.currScore;
            breakLineCount = data.breakLineCount;
            CurChangeCount = data.leftChangeItemCount;
            isReviveRespone = data.isReviveRespone;
            isCounting = data.isCounting;
            isCounted = data.isCounted;
            gameEndState = data.gameEndState;
            isBoomBlock = false;
            currTutoRotateCnt = 0;

            changeItem.InitChangeItem(CurChangeCount);
        }

        public void SaveTo(SaveInGameData data)
        {
            data.currScore = score;
            data.breakLineCount = breakLineCount;
            data.leftChangeItemCount = CurChangeCount;
            data.isReviveRespone = isReviveRespone;
            data.isCounting = isCounting;
            data.isCounted = isCounted;
            data.gameEndState = gameEndState;
        }

        public void AddScoreBlock(int blockCount)
        {
            score += blockCount;
        }

        public void AddScoreLine(int lineCount, int specialBlockCount)
        {
            // 10 x (lines + special blocks) x lines: 2 lines with 1 special block give 60.
            score += 10 * (lineCount + specialBlockCount) * lineCount;
            BreakLineCount += lineCount;
        }

        /// <summary>
        /// The first shape whose requireLine is reached and that the player has not seen unlocked
        /// yet is shown in ShapeUnlockPopup, behind any open popup; a later change shows the next.
        /// </summary>
        private void CheckUnlockShape(int newCount)
        {
            var shapes = SdbInstance<ShapeArray>.Get().shapes;
            var unlockedList = GameDataManager2.userInfo_Cache.unblockIdList;
            for (int i = 0; i < shapes.Length; i++)
            {
                if (shapes[i].requireLine == 0 || shapes[i].requireLine > newCount
                    || unlockedList.Contains(shapes[i].shapeId))
                {
                    continue;
                }

                unlockShowShapeID = shapes[i].shapeId;
                unlockedList.Add(unlockShowShapeID);
                Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
                Singleton<PopupManager>.Instance.ShowPopup(PopupType.ShapeUnlockPopup, true);
                return;
            }
        }
    }
}
