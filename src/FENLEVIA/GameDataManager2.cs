/*
 * Keeps three save records (user info, ad info and game situation) as static caches and stores
 * each one as a FastJson string in PlayerPrefs, keyed by the DataType name. InitGameDataManager2
 * builds a default for each record. InitData then either loads the stored JSON and runs
 * DefaultCheck against that default, or writes the default and returns it. Callers change the
 * cached fields and then call SaveCache for that DataType, as SoundManager.SetSound does.
 */
using UnityEngine;
using FENLEVIA.Util;
using FENLEVIA.Sdb;

namespace FENLEVIA
{
    public class GameDataManager2 : Singleton<GameDataManager2>
    {
        /// <summary>
        /// These are static and stay null until InitGameDataManager2 assigns them.
        /// </summary>
        public static UserInfo userInfo_Cache;
        public static AdInfo adInfo_Cache;
        public static GameSituation gameSituation_Cache;

        /// <summary>
        /// Must run before SoundManager.InitSoundManager, because that reads userInfo_Cache. When
        /// isReset is set, every PlayerPrefs key is erased, so all three records go back to their
        /// defaults.
        /// </summary>
        public void InitGameDataManager2()
        {
            CommonSetting commonData = SdbInstance<CommonSetting>.Get();

            if (commonData.isReset)
            {
                PlayerPrefs.DeleteAll();
            }
            // Init Situation
            GameSituation situation = new GameSituation();
            // The reset runs before InitData so that a first launch stores a reset situation. If a
            // record is already stored, the loaded one replaces this default.
            situation.ResetGameSituation(Logic.InGameController.changeItemMax);
            gameSituation_Cache = InitData<GameSituation>(DataType.GameSituation, situation);

            // Init UserInfo
            UserInfo initUserInfo = new UserInfo(commonData.beginCoin, commonData.beginStar, commonData.initCharcterType);
            userInfo_Cache = InitData<UserInfo>(DataType.UserInfo, initUserInfo);


            AdInfo initAdInfo = new AdInfo();
            adInfo_Cache = InitData<AdInfo>(DataType.AdInfo, initAdInfo);
        }

        public void SaveCache(DataType dataType)
        {
            // A DataType with no case falls to default, and nothing is written.
            switch(dataType)
            {
                case DataType.UserInfo :
                    SaveDataToJson<UserInfo>(dataType, userInfo_Cache);
                    break;

                case DataType.AdInfo:
                    SaveDataToJson<AdInfo>(dataType, adInfo_Cache);
                    break;

                case DataType.GameSituation:
                    SaveDataToJson<GameSituation>(dataType, gameSituation_Cache);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 유저 데이터를 초기화
        /// </summary>
        public T InitData<T>(DataType dataType, T defaultT) where T : ISaveData
        {
            var key = dataType.ToString();
            if (PlayerPrefs.HasKey(key))
            {
                var data = LoadDataFromJson<T>(dataType, defaultT);
                // The default instance is passed in so that DefaultCheck can compare each loaded
                // field with its counterpart.
                data.DefaultCheck(defaultT);
                return data;
            }

            // On a first launch, or after a reset, the default is written immediately, so later
            // loads find the key.
            SaveDataToJson<T>(dataType, defaultT);
            return defaultT;
        }

        /// <summary>
        /// 유저 데이터를 Json으로 변환해 PlayerPrefs에 저장
        /// </summary>
        public void SaveDataToJson<T>(DataType dataType, T data)
        {
            var jsonObj = FastJson.Serialize(data);
            PlayerPrefs.SetString(dataType.ToString(), jsonObj);
            Debug.Log("SAVED!! key: " + dataType.ToString());
            // PlayerPrefs.Save writes to disk on every call, not only when the app quits.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Json으로 저장된 유저 데이터를 가져옴
        /// </summary>
        public T LoadDataFromJson<T>(DataType dataType, T defualtT)
        {
            if (!PlayerPrefs.HasKey(dataType.ToString()))
            {
                // InitData checks HasKey before calling this, so that path never reaches this
                // throw.
                throw new UnityException("DataType: " + dataType.ToString() + "is Not Initailize!!");
            }
            var jsonStr = PlayerPrefs.GetString(dataType.ToString(), "NULL");

            return FastJson.Deserialize<T>(jsonStr);
        }
    }
}
