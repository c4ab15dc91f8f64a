using System;
using System.Collections.Generic;
using FENLEVIA.Logic;

namespace FENLEVIA
{
    /// <summary>
    /// The round in progress, saved under DataType.GameSituation: the board, the pieces in hand,
    /// the shape ignore list and the round's counters.
    /// </summary>
    [Serializable]
    public class GameSituation : ISaveData
    {
        public SaveBlockData[,] boardData; // [x,y]
        public SaveShapeData[] shapeDatas;
        public List<int> blockIgnoreList;
        public SaveInGameData inGameData;

        /// <summary>
        /// An empty 8x8 board, no pieces (so new ones are drawn) and a fresh SaveInGameData with
        /// changeItemMax item uses.
        /// </summary>
        public void ResetGameSituation(int changeItemMax)
        {
            boardData = new SaveBlockData[8, 8];
            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    boardData[x, y] = new SaveBlockData();
                }
            }
            shapeDatas = new SaveShapeData[0];
            blockIgnoreList = new List<int>();
            inGameData = new SaveInGameData();
            inGameData.ResetData(changeItemMax);
        }

        public void DefaultCheck(ISaveData me)
        {
            GameSituation data = me as GameSituation;
            SaveHelper.CheckNullData<SaveBlockData[,]>(ref boardData, data.boardData);
            SaveHelper.CheckNullData<SaveShapeData[]>(ref shapeDatas, data.shapeDatas);
            SaveHelper.CheckNullData<List<int>>(ref blockIgnoreList, data.blockIgnoreList);
            SaveHelper.CheckNullData<SaveInGameData>(ref inGameData, data.inGameData);
        }
    }
}

namespace FENLEVIA.Logic
{
    [Serializable]
    public class SaveBlockData
    {
        public OnBlockType onBlockType = OnBlockType.None;
        public int shapeID;
    }

    [Serializable]
    public class SaveShapeData
    {
        public bool[,] blockArr; // the current, possibly rotated grid, [x,y]
        public int shapeID;
        public List<OnBlockType> onBlockTypes = new List<OnBlockType>(); // row-major, one per true cell
    }
}
