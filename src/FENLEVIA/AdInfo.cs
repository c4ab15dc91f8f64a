/*
 * Persistent ad-related record that holds a last exit time, a background-or-closed flag, a
 * game-end counter and a coin ad popup time, each wrapped in SaveType. The constructor supplies
 * the defaults. DefaultCheck passes each field by reference, together with the matching field of a
 * given default record, to SaveHelper.CheckNullData.
 */
using UnityEngine;
using System;

namespace FENLEVIA
{
    public class AdInfo : ISaveData
    {
        //최종 게임 종료 시각
        public SaveType<DateTime> outDateTime;
        //벡그라운드 혹은 닫힘 상태임?
        public SaveType<bool> isFocusOuted;
        public SaveType<int> gameEndCount;
       
        //마지막 광고 종료시간. 
        public SaveType<DateTime> coinAdPopupTime;

        public AdInfo()
        {
            // Both timestamps default to the local time at which the record is constructed.
            outDateTime = new SaveType<DateTime>(DateTime.Now);
            isFocusOuted = new SaveType<bool>(false);
            gameEndCount = new SaveType<int>(0);
            coinAdPopupTime = new SaveType<DateTime>(DateTime.Now);
        }

        public void DefaultCheck(ISaveData me)
        {
            // The cast uses as, so passing a record of another type gives null and the first field
            // access below throws NullReferenceException.
            AdInfo data = me as AdInfo;
            SaveHelper.CheckNullData<SaveType<DateTime>>(ref outDateTime, data.outDateTime);
            SaveHelper.CheckNullData<SaveType<bool>>(ref isFocusOuted, data.isFocusOuted);
            SaveHelper.CheckNullData<SaveType<int>>(ref gameEndCount, data.gameEndCount);
            SaveHelper.CheckNullData<SaveType<DateTime>>(ref coinAdPopupTime, data.coinAdPopupTime);
        }
    }
}
