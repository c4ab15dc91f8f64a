using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FENLEVIA.Util;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// A beam across the board along one row or column. laserImage sits on the laser's own object,
    /// so sizing the object sizes the beam.
    /// </summary>
    public class BoomLaser : MonoBehaviour
    {
        [SerializeField]
        private Image laserImage;
        // Length along the beam and thickness, for a horizontal laser.
        [SerializeField]
        private Vector2 laserSize;

        private RectTransform rectTrs { get { return transform as RectTransform; } }

        public void InitBoomLaser(LaserDir laserDir, int shapeID, Vector2 localPos)
        {
            transform.DOKill();
            laserImage.DOKill();
            transform.localPosition = localPos;
            bool isHorizontal = laserDir == LaserDir.Horizontal;
            rectTrs.sizeDelta = isHorizontal ? laserSize : new Vector2(laserSize.y, laserSize.x);
            // Hidden until shown: the beam grows across its thickness.
            transform.localScale = isHorizontal ? new Vector3(1, 0, 1) : new Vector3(0, 1, 1);
            laserImage.color = Singleton<SkinManager>.Instance.skinData.GetShapeColor(shapeID);
        }

        public IEnumerator ShowBoomLaser(float showTime, float fadeTime)
        {
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.BoomLaser);
            yield return transform.DOScale(Vector3.one, showTime).WaitForCompletion();
            yield return laserImage.DOFade(0, fadeTime).WaitForCompletion();
        }
    }
}
