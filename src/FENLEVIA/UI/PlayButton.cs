/*
 * Animates a play button by scale tweens. After Init it pulses between its scale and 0.85 forever.
 * Pointer down shrinks it to 0.8, and pointer up restarts a pulse toward 0.9 from scale 1. A press
 * plays a click sound and punches the scale. Each handler first stops the running tween through
 * ResetAndKill, so tweens never overlap on the image transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

using FENLEVIA.Base;
using FENLEVIA.Util;

namespace FENLEVIA.UI
{
    public class PlayButton : MPObject, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Transform buttonImageTrs;
        
        private bool isPressed;

        public override void Init()
        {
            base.Init();

            buttonImageTrs.DOScale(0.85f, 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);

            isPressed = false;
        }

        public override void Release()
        {
            base.Release();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            ResetAndKill(buttonImageTrs);
            buttonImageTrs.DOScale(0.8f, 0.2f);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ResetAndKill(buttonImageTrs);
            // The scale is forced to 1 so the idle pulse always starts from the same size,
            // whatever the reset left behind.
            buttonImageTrs.localScale = Vector3.one;
            buttonImageTrs.DOScale(0.9f, 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
        }

        public void OnPressedPlayButton()
        {
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.ButtonClick);

            ResetAndKill(buttonImageTrs);
            buttonImageTrs.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.4f, 10, 2f);
        }

        /// <summary>
        /// Restarts the transform's tweens so the scale jumps back to their starting values, then
        /// kills them, so the next tween begins from a known scale.
        /// </summary>
        public void ResetAndKill(Transform trs)
        {
            trs.DORestart();
            trs.DOKill();
        }
    }
}
