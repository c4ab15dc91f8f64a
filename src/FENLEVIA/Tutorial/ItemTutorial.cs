using UnityEngine;
using DG.Tweening;
using FENLEVIA.Base;

namespace FENLEVIA.Tutorial
{
    /// <summary>
    /// The pulsing finger shown the first time the change item is used: on the button while the
    /// end countdown runs, then on the first piece once the item is picked.
    /// </summary>
    public class ItemTutorial : MPObject
    {
        // Each finger sits under the parent whose local space its caller passes: shapeFinger in the
        // pieces' (ShapeGenerator's) space, buttonFinger in the change item's parent space.
        [SerializeField] private Transform shapeFinger;
        [SerializeField] private Transform buttonFinger;

        public override void PreInit()
        {
            base.PreInit();
            StopTutoFinger();
        }

        public override void Init()
        {
            base.Init();
            StopTutoFinger();
        }

        public void PlayChangeShapePoint(Vector3 localPos)
        {
            StopTutoFinger();
            PlayFinger(shapeFinger, localPos);
        }

        public void PlayChangeButtonPoint(Vector3 localPos)
        {
            StopTutoFinger();
            PlayFinger(buttonFinger, localPos);
        }

        public void StopTutoFinger()
        {
            StopFinger(shapeFinger);
            StopFinger(buttonFinger);
        }

        private void PlayFinger(Transform finger, Vector3 localPos)
        {
            finger.gameObject.SetActive(true);
            finger.localPosition = localPos;
            finger.DOScale(0.8f, 0.4f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
        }

        private void StopFinger(Transform finger)
        {
            finger.DOKill();
            finger.localScale = Vector3.one;
            finger.gameObject.SetActive(false);
        }
    }
}
