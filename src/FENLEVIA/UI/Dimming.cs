using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FENLEVIA.Base;

namespace FENLEVIA.UI
{
    /// <summary>
    /// A dark full-screen image under one stacked popup; it also blocks touches to what lies below.
    /// </summary>
    public class Dimming : MPObject
    {
        [SerializeField] private Image dimImage;
        [SerializeField] private float dimAlpha = 0.7f;
        [SerializeField] private float fadeTime = 0.2f;

        public void ShowDimming()
        {
            dimImage.DOKill();
            dimImage.color = new Color(0f, 0f, 0f, 0f);
            dimImage.DOFade(dimAlpha, fadeTime);
        }

        public void HideDimming()
        {
            dimImage.DOKill();
            dimImage.color = new Color(0f, 0f, 0f, 0f);
        }
    }
}
