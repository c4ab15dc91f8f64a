/*
 * Tutorial popup that shows one CanvasGroup page at a time by switching alpha. ShowPopup resets to
 * page 0, NextTutorial advances with a punch-scale until the last page, and a press invokes
 * OnSkipPopup for its subscribers.
 */
using UnityEngine;
using DG.Tweening;
using FENLEVIA.Base;
using System;
using System.Collections;
using FENLEVIA.Util;

namespace FENLEVIA.UI
{
    public class TutorialPopup : PopupBase
    {
        [SerializeField] CanvasGroup[] tutoGroups;
        /// <summary>
        /// Starts as an empty delegate, so Invoke works with no subscribers.
        /// </summary>
        public Action OnSkipPopup = delegate { };

        int currIdx;

        public override IEnumerator ShowPopup()
        {
            SetTutorialGroup(0);


            yield return base.ShowPopup();
        }

        public void OnPressedTutorialPopup()
        {
            OnSkipPopup.Invoke();
        }

        public void SetTutorialGroup(int idx)
        {
            if (idx < 0 || idx >= tutoGroups.Length)
            {
                Debug.LogError("Tuto Idx is Wrong: " + idx);
                return;
            }

            // Hides the page shown last before showing the new one. currIdx starts at 0, so the
            // first call hides page 0 and then shows it again.
            tutoGroups[currIdx].alpha = 0f;
            tutoGroups[idx].alpha = 1f;

            currIdx = idx;
        }

        public void NextTutorial()
        {
            // On the last page further calls do nothing, so currIdx never passes the end of the
            // array.
            if (currIdx + 1 >= tutoGroups.Length)
                return;

            // Completes any running punch first, so quick repeated taps do not stack scale
            // offsets.
            transform.DOComplete(true);
            transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.5f, 8, 0.5f);

            tutoGroups[currIdx].alpha = 0f;
            currIdx++;
            tutoGroups[currIdx].alpha = 1f;
        }
    }
}
