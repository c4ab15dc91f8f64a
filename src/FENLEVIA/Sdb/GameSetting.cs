using System;
using System.Collections.Generic;
using FENLEVIA.Logic;

namespace FENLEVIA.Sdb
{
    [Serializable]
    public class GameSetting
    {
        public int[] ignoreBlockIDs; // never counted as landable
        public int[] ignoreOverlapIDs; // at most once per refill
        public Dictionary<OnBlockType, RandomLineCycle> specialBlockCycleDic;
    }

    /// <summary>
    /// From requireLine[i] cleared lines on, a special block comes every cycleRandMinLine[i] to
    /// cycleRandMaxLine[i] lines; nextClearedLine is the run-time state (see GameUtil.IsSpawnSpecialBlock).
    /// </summary>
    [Serializable]
    public class RandomLineCycle
    {
        public int[] requireLine;
        public int[] cycleRandMinLine;
        public int[] cycleRandMaxLine;
        public int nextClearedLine;
    }
}
