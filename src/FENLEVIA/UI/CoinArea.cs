using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FENLEVIA.Base;

namespace FENLEVIA.UI
{
    /// <summary>
    /// The coin counter of a scene. It can be lifted in front of a popup and returned afterwards.
    /// </summary>
    public class CoinArea : MPObject
    {
        [SerializeField] private Text coinText;

        private int curValue;
        private Coroutine countRoutine;
        private Transform oriParent;

        public void InitGoodsArea(int value)
        {
            countRoutine = RestartCo(countRoutine, null);
            SetValue(value);
        }

        /// <summary>
        /// CountUp counts from the shown value to newValue over time; OncePunchScale shows newValue
        /// at once and punches the area.
        /// </summary>
        public void ChangeGoodsValue(int newValue, GoodsChangeType changeType, float time)
        {
            countRoutine = RestartCo(countRoutine, null);

            switch (changeType)
            {
                case GoodsChangeType.CountUp:
                    countRoutine = StartCoroutine(CountUp(curValue, newValue, time));
                    break;
                case GoodsChangeType.OncePunchScale:
                    SetValue(newValue);
                    transform.DOComplete();
                    transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), time, 8, 0.5f);
                    break;
            }
        }

        IEnumerator CountUp(int from, int to, float time)
        {
            for (float currTime = Time.deltaTime; currTime < time; currTime += Time.deltaTime)
            {
                SetValue(from + (int)((to - from) * (currTime / time)));
                yield return null;
            }
            SetValue(to);
        }

        void SetValue(int value)
        {
            curValue = value;
            coinText.text = value.ToString();
        }

        /// <summary>
        /// Moves the area under popupTrs, keeping its place on screen, and draws that layer on top.
        /// </summary>
        public void SetFrontPopup(Transform popupTrs, SceneType sceneType)
        {
            oriParent = transform.parent;
            transform.SetParent(popupTrs, true);
            popupTrs.SetAsLastSibling();
        }

        public void ReturnParent()
        {
            transform.SetParent(oriParent, true);
        }
    }
}
