using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FENLEVIA.Base;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// A block that sits in a piece or on the board. This class is also the normal block; BoomBlock
    /// and LayerBlock add their own front image and effects.
    /// </summary>
    public class OnBoardBlock : MPObject
    {
        [SerializeField]
        protected Image blockBG;

        public OnBlockType blockType { get; set; }
        public int shapeID { get; private set; }
        public RectTransform rectTrs { get { return transform as RectTransform; } }

        private Color blockColor;
        private Coroutine greyRoutine;

        // Awake runs once per instance when the pool creates it, so PreInit always comes before
        // the first InitOnBoardBlock.
        protected void Awake()
        {
            PreInit();
        }

        public virtual void InitOnBoardBlock(int shapeID, Color shapeColor)
        {
            this.shapeID = shapeID;
            blockColor = shapeColor;
            blockBG.color = shapeColor;
        }

        public Color GetBlockColor()
        {
            return blockColor;
        }

        public void AttachBoard(Transform parent, Vector3 worldPos)
        {
            // The piece's press scale and rotation are dropped, so the block fits its cell.
            transform.DOKill();
            transform.SetParent(parent);
            transform.position = worldPos;
            transform.localScale = Vector3.one;
            transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Deactivating greys the background over changeTime; activating restores the colour at once.
        /// </summary>
        public virtual void ActivateBlock(bool isActivate, float changeTime)
        {
            greyRoutine = RestartCo(greyRoutine, isActivate ? null : FadeToGrey(changeTime));
            if (isActivate)
            {
                blockBG.color = blockColor;
            }
        }

        private IEnumerator FadeToGrey(float changeTime)
        {
            float grey = blockColor.r * 0.3f + blockColor.g * 0.59f + blockColor.b * 0.11f;
            for (float t = 0; t < changeTime; t += Time.deltaTime)
            {
                float k = t / changeTime;
                blockBG.color = new Color(blockColor.r + (grey - blockColor.r) * k, blockColor.g + (grey - blockColor.g) * k,
                    blockColor.b + (grey - blockColor.b) * k, 1f);
                yield return null;
            }
            blockBG.color = new Color(grey, grey, grey, 1f);
        }

        public virtual void InitBeforeCheck() { }

        public virtual void ReleaseBlock()
        {
            // BreakBlock shrinks and fades the block; a pooled block comes back whole.
            blockBG.DOKill();
            transform.localScale = Vector3.one;
        }

        protected void StopIdleEffect()
        {
            transform.DOKill();
        }

        /// <summary>
        /// Shrinks and fades the block away, then calls Complete, which returns it to its pool.
        /// </summary>
        public virtual IEnumerator BreakBlock(Action Complete = null)
        {
            transform.DOScale(0, 0.3f);
            yield return blockBG.DOFade(0, 0.3f).WaitForCompletion();
            if (Complete != null)
            {
                Complete();
            }
        }
    }
}
