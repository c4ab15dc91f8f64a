using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using FENLEVIA.Base;
using FENLEVIA.Logic;
using FENLEVIA.Util;

namespace FENLEVIA.UI
{
    /// <summary>
    /// The round-end countdown: one tick sound a second, then the end callback. Time does not run
    /// while paused.
    /// </summary>
    public class EndCounter : MPObject
    {
        [SerializeField] private Text countText;
        [SerializeField] private int countTime = 5;

        private Coroutine countRoutine;
        private bool isPause;

        public bool IsPlaying { get { return countRoutine != null; } }

        public override void PreInit()
        {
            base.PreInit();
            countText.gameObject.SetActive(false);
        }

        public void StartCounter(Action OnCountEnd)
        {
            isPause = false;
            countText.gameObject.SetActive(true);
            countRoutine = RestartCo(countRoutine, CountRoutine(OnCountEnd));
        }

        public void PauseCounter(bool isPause)
        {
            this.isPause = isPause;
        }

        public void StopCounter()
        {
            countRoutine = RestartCo(countRoutine, null);
            countText.gameObject.SetActive(false);
            InGameData.Instance.isCounting = false;
        }

        private IEnumerator CountRoutine(Action OnCountEnd)
        {
            for (int left = countTime; left > 0; --left)
            {
                countText.text = left.ToString();
                Singleton<SoundManager>.Instance.PlayEffect(EffectSound.EndCounter);
                float time = 0f;
                while (time < 1f)
                {
                    if (!isPause) { time += Time.deltaTime; }
                    yield return null;
                }
            }
            countRoutine = null;
            countText.gameObject.SetActive(false);
            OnCountEnd();
        }
    }
}
