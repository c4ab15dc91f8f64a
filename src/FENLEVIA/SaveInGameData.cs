/*
 * Serializable per-run state: score, cleared-line count, remaining change-item uses, several
 * counting and revive flags, and the cause of game over. ResetData prepares a new run: item uses
 * are refilled to changeItemMax, isShowBestScore starts true, the other flags start false and
 * gameEndState starts as None.
 */
using System;
using UnityEngine;
using FENLEVIA.Logic;

namespace FENLEVIA
{
    [Serializable]
    public class SaveInGameData
    {
        public int currScore;   
        public int breakLineCount;
        public int leftChangeItemCount; //남은 아이템 사용횟수
        public bool isReviveRespone;
        public bool isCounting;
        public bool isCounted;
        public bool isShowBestScore;
        public GameEndState gameEndState; //게임오버 원인

        public SaveInGameData()
        {
         
        }

        public void ResetData(int changeItemMax)
        {
            currScore = 0;
            breakLineCount = 0;
            leftChangeItemCount = changeItemMax;
            isReviveRespone = false;
            isCounting = false;
            isCounted = false;
            isShowBestScore = true;
            gameEndState = GameEndState.None;

            Debug.Log("REST DAAT");
        }
    }
}
