/*
 * Serializable save record for the player: coins, stars, high score, owned and equipped
 * characters, unblockIdList, sound switches and several first-use and ad flags. The parameterless
 * constructor leaves every field null; the other constructor builds a new player's defaults.
 * DefaultCheck passes each field, along with its counterpart in a default record, to
 * SaveHelper.CheckNullData, so that list must match the field declarations.
 */
using System;
using System.Collections.Generic;
using FENLEVIA.Logic;

namespace FENLEVIA
{
    [Serializable]
    public class UserInfo : ISaveData
    {
        public SaveType<int> coin; //소유코인
        public SaveType<int> star; // 소유 스타
        public SaveType<int> highScore; // 최고점수
        public List<CharacterType> haveCharacterList; //보유 캐릭터들
        public SaveType<CharacterType> currCharacterType; // 현재 장착캐릭터    
        public List<int> unblockIdList;
        public UserSoundInfo userSoundInfo; // SFX, BGM
        public SaveType<bool> isItemUseFirst;
        public SaveType<bool> isFirstTutorial;
        public SaveType<bool> isRemoveAd;
        public SaveType<bool> isFirstUseItem;

        /// <summary>
        /// Every field stays null until it is assigned elsewhere.
        /// </summary>
        public UserInfo()
        {

        }

        public UserInfo(int startCoin, int startStar, CharacterType initChararacter)
        {   
            coin = new SaveType<int>(startCoin);
            star = new SaveType<int>(startStar);
            highScore = new SaveType<int>(0);    
            haveCharacterList = new List<CharacterType>();
            // The starting character is both owned and equipped, so at creation currCharacterType
            // names an entry in haveCharacterList.
            haveCharacterList.Add(initChararacter);
            currCharacterType = new SaveType<CharacterType>(initChararacter);
            unblockIdList = new List<int>();
            // BGM and SFX both start on; SoundManager reads these values during its init.
            userSoundInfo = new UserSoundInfo(true, true);
            isItemUseFirst = new SaveType<bool>(true);
            isFirstTutorial = new SaveType<bool>(true);
            isRemoveAd = new SaveType<bool>(false);
            isFirstUseItem = new SaveType<bool>(true);
        }

        public void DefaultCheck(ISaveData me)
        {
            // The cast uses as, so passing anything other than a UserInfo gives null and the first
            // access to data throws.
            UserInfo data = me as UserInfo;
            SaveHelper.CheckNullData<SaveType<int>>(ref coin, data.coin);
            SaveHelper.CheckNullData<SaveType<int>>(ref star, data.star);
            SaveHelper.CheckNullData<SaveType<int>>(ref highScore, data.highScore);
            SaveHelper.CheckNullData<List<CharacterType>>(ref haveCharacterList, data.haveCharacterList);
            SaveHelper.CheckNullData<SaveType<CharacterType>>(ref currCharacterType, data.currCharacterType);
            SaveHelper.CheckNullData<List<int>>(ref unblockIdList, data.unblockIdList);
            SaveHelper.CheckNullData<UserSoundInfo>(ref userSoundInfo, data.userSoundInfo);
            SaveHelper.CheckNullData<SaveType<bool>>(ref isItemUseFirst, data.isItemUseFirst);
            SaveHelper.CheckNullData<SaveType<bool>>(ref isFirstTutorial, data.isFirstTutorial);
            SaveHelper.CheckNullData<SaveType<bool>>(ref isRemoveAd, data.isRemoveAd);
            SaveHelper.CheckNullData<SaveType<bool>>(ref isFirstUseItem, data.isFirstUseItem);
        }
    }

    [Serializable]
    public class UserSoundInfo
    {
        public bool bgmOn;
        public bool sfxOn;

        /// <summary>
        /// Leaves both switches false.
        /// </summary>
        public UserSoundInfo()
        {

        }

        public UserSoundInfo(bool isBgmOn, bool isSfxOn)
        {
            this.bgmOn = isBgmOn;
            this.sfxOn = isSfxOn;
        }
    }
}
