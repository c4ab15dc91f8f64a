using System;
using UnityEngine;
using FENLEVIA.Logic;

namespace FENLEVIA.Sdb
{
    /// <summary>
    /// Global tuning. isReset wipes every PlayerPrefs key at start.
    /// </summary>
    [Serializable]
    public class CommonSetting
    {
        public int beginCoin;
        public int beginStar;
        public CharacterType initCharcterType;
        public bool isReset;
        public int adReward;
        public int eventAdRewardMultiple;
        public int changeItemCost;
        public float loadingPopupDuration;
        public Color adDisableButtonColor;
        public Color adDisableTextColor;
        public int[] coins; // coins per coin pack, in the store's product order
    }
}
