/*
 * Plays a background track and a fixed set of one-shot effects through two AudioSources.
 * InitSoundManager loads every clip from Resources, reads the on/off choices from
 * GameDataManager2.userInfo_Cache and applies them. SetSound changes one choice, saves UserInfo
 * and applies the settings again. Delayed effects are queued and played by Invoke in first-in,
 * first-out order. While a sound is off, effects are dropped, and playing, pausing and resuming
 * the BGM do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using FENLEVIA.Util;
using FENLEVIA.Sdb;

namespace FENLEVIA
{
    public class SoundManager : Singleton<SoundManager>
    {
        [SerializeField] AudioSource bgmSource;
        [SerializeField] AudioSource effSource;

        Dictionary<EffectSound, AudioClip> effectDic;
        Queue<EffectSound> delayEffQueue;

        public bool isSFXOn { get; private set; }
        public bool isBGMOn { get; private set; }
        
        public void InitSoundManager(bool isOnBGM = true)
        {
            delayEffQueue = new Queue<EffectSound>();
            effectDic = new Dictionary<EffectSound, AudioClip>();

            InitSources();

            // ApplySetting을 하기전, 게임데이터매니저가 유저데이터를 먼저 로드한 상태여야함.
            isBGMOn = GameDataManager2.userInfo_Cache.userSoundInfo.bgmOn;
            isSFXOn = GameDataManager2.userInfo_Cache.userSoundInfo.sfxOn;
            ApplySetting();
        }

        void InitSources()
        {
            // The clip is loaded from Resources/Sounds/BGM/Main; Resources.Load returns null if
            // that asset is missing.
            bgmSource.clip = Resources.Load<AudioClip>("Sounds/BGM/Main");

            AddEffectSound(EffectSound.BoomLaser);
            AddEffectSound(EffectSound.ButtonClick);
            AddEffectSound(EffectSound.BuyCharacter);
            AddEffectSound(EffectSound.GetStar);
            AddEffectSound(EffectSound.LandBlock);
            AddEffectSound(EffectSound.LineClear);
            AddEffectSound(EffectSound.EndCounter);
            AddEffectSound(EffectSound.ReviveBoard);
            AddEffectSound(EffectSound.Congratulate);
            AddEffectSound(EffectSound.GameOverHighScore);
            AddEffectSound(EffectSound.HighScoreText);
            AddEffectSound(EffectSound.ScoreText);
            AddEffectSound(EffectSound.RevivePopup);
            AddEffectSound(EffectSound.ShapeChange);
            AddEffectSound(EffectSound.GameOver);
            AddEffectSound(EffectSound.ShapeRotate);
        }

        void AddEffectSound(EffectSound effType)
        {
            // The clip path is Sounds/SFX/ plus the enum name; for example, LineClear loads
            // Sounds/SFX/LineClear. Adding the same effect twice makes Dictionary.Add throw. An
            // effect never added here makes PlayEffect throw KeyNotFoundException.
            effectDic.Add(effType, GetSFX(effType.ToString()));
        }

        /// <summary>
        /// 소리를 껏다키는 셋팅에 관한 메서드,
        /// </summary>
        public void SetSound(SoundType soundType, bool isOn)
        {
            switch (soundType)
            {
                case SoundType.Bgm:
                    isBGMOn = isOn;
                    // The cache is updated before SaveCache so that the saved JSON includes the
                    // new value.
                    GameDataManager2.userInfo_Cache.userSoundInfo.bgmOn = isBGMOn;            
                    break;

                case SoundType.SFX:
                    isSFXOn = isOn;
                    GameDataManager2.userInfo_Cache.userSoundInfo.sfxOn = isSFXOn;
                    break;
            }

            GameDataManager2.Instance.SaveCache(DataType.UserInfo);
            ApplySetting();
        }

        public void ApplySetting()
        {   
            // Turning BGM on starts it only if it is not already playing, so calling this again
            // does not restart the track.
            if (isBGMOn) { PlayBGM();
            } else { StopBGM(); }
        }

        public void PlayBGM()
        {
            if (isBGMOn && !bgmSource.isPlaying)
            {
                bgmSource.Play();
            }
        }

        public void PauseBGM()
        {
            if (isBGMOn && bgmSource.isPlaying)
            {
                bgmSource.Pause();
            }
        }

        public void ResumeBGM()
        {
            if (isBGMOn)
            {
                bgmSource.UnPause();
            }
        }

        public void StopBGM()
        {
            bgmSource.Stop();
        }

        AudioClip GetSFX(string sfxName)
        {
            return Resources.Load<AudioClip>("Sounds/SFX/" + sfxName);
        }

        public void PlayEffect(EffectSound effSound, float delay = 0f)
        {
            if(!isSFXOn)
            {
                return;
            }

            // Only an exact 0 plays immediately; any other value, including a negative one, goes
            // through Invoke.
            if (delay == 0f)
            {
                effSource.PlayOneShot(effectDic[effSound]);
            }
            else
            {
                // Each delayed call plays the oldest queued effect, not necessarily its own. For
                // example, if A is queued with a 1 s delay and then B with 0.5 s, the 0.5 s call
                // plays A and the 1 s call plays B.
                delayEffQueue.Enqueue(effSound);
                Invoke("DelayPlayEffect", delay);
            }
        }

        void DelayPlayEffect()
        {
            // isSFXOn is checked only when the effect is queued, so a delayed effect still plays
            // if SFX is turned off in the meantime.
            effSource.PlayOneShot(effectDic[delayEffQueue.Dequeue()]);
        }
    }
}
