using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using FENLEVIA.Base;

namespace FENLEVIA.UI
{
    /// <summary>
    /// A short message that hides itself after showTime seconds.
    /// </summary>
    public class InfoToast : MPObject
    {
        [SerializeField] private Text infoText;
        [SerializeField] private float showTime = 2f;

        private Coroutine hideRoutine;

        public bool isShowing { get; private set; }

        public override void PreInit()
        {
            base.PreInit();
            Hide();
        }

        public void Show(string text)
        {
            infoText.text = text;
            infoText.gameObject.SetActive(true);
            isShowing = true;
            hideRoutine = RestartCo(hideRoutine, HideRoutine());
        }

        public void SkipToast()
        {
            hideRoutine = RestartCo(hideRoutine, null);
            Hide();
        }

        private IEnumerator HideRoutine()
        {
            yield return new WaitForSeconds(showTime);
            hideRoutine = null;
            Hide();
        }

        private void Hide()
        {
            infoText.gameObject.SetActive(false);
            isShowing = false;
        }
    }
}
