/*
 * Implements a block that takes several hits before it disappears, along with the interface shared
 * by such hit-absorbing blocks. OnDisruptBlock is the logic step: it counts a hit down from the
 * serialized blockingCnt and records in savingBlockType what the cell keeps. BreakLayerBlock is
 * the presentation step that follows. It plays the crack animation once for a surviving layer and
 * reports through its return value whether the block remains. InitBeforeCheck clears the flags
 * these two methods set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using FENLEVIA.Util;
using DG.Tweening;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// isBreaked is raised only by a first-break hit, and savingBlockType holds the type the cell
    /// keeps after the hit.
    /// </summary>
    public interface IDisruptSpecialBlock
    {
        bool OnDisruptBlock(bool isFirstBreak);
        bool isBreaked { get; }
        OnBlockType savingBlockType { get; }
    }

    public class LayerBlock : OnBoardBlock, IDisruptSpecialBlock
    {
        public OnBlockType savingBlockType { get; set; }

        [SerializeField]
        private Image frontImage;
        [SerializeField]
        private int blockingCnt;
        [SerializeField]
        private ParticleSystem particle;

        private ParticleSystem.MainModule module;

        /// <summary>
        /// Remaining hits, reset from blockingCnt on every InitOnBoardBlock.
        /// </summary>
        private int currBlockingCnt;
        /// <summary>
        /// Set by a surviving hit and consumed by BreakLayerBlock, so the crack animation plays
        /// once per hit.
        /// </summary>
        private bool isLayer2Ani;
        private bool isDestoryAni;

        public bool isBreaked { get; set; }
        /// <summary>
        /// Guards the first-break path of BreakLayerBlock until the next InitBeforeCheck.
        /// </summary>
        private bool isFirstBreaked;

        private Material hsvMat;

        public override void PreInit()
        {
            base.PreInit();
            module = particle.main;
            hsvMat = frontImage.material;
        }

        public override void InitOnBoardBlock(int shapeID, Color shapeColor)
        {
            base.InitOnBoardBlock(shapeID, shapeColor);
            CustomGradient cg = Singleton<SkinManager>.Instance.GetGradient(shapeID);
            module.startColor = new ParticleSystem.MinMaxGradient(cg.startColor, cg.endColor);
            // Starts as the block's own type until a hit overwrites it.
            savingBlockType = blockType;
            Sprite sprite = Singleton<SkinManager>.Instance.GetBlockSkin(OnBlockType.LayerBlock2, shapeID);
            frontImage.sprite = sprite;
            frontImage.rectTransform.sizeDelta = new Vector2(85, 85);
            // Enabled state and full colour are restored because AnimBreakBlock fades the image
            // out; its shrunken scale is reset in ReleaseBlock.
            frontImage.enabled = true;
            frontImage.color = Color.white;
            currBlockingCnt = blockingCnt;
        }
        public override void ActivateBlock(bool isActivate, float changeTime)
        {
            base.ActivateBlock(isActivate, changeTime);
            if (isActivate)
            {
                hsvMat.SetVector("_HSLAAdjust", Vector4.zero);
            }
            else
            {
                hsvMat.DOVector(new Vector4(0, -1, 0, 0), "_HSLAAdjust", changeTime);
            }
        }

        public override void ReleaseBlock()
        {
            base.ReleaseBlock();
            frontImage.transform.localScale = Vector3.one;
        }

        public override void InitBeforeCheck()
        {
            base.InitBeforeCheck();
            isLayer2Ani = false;
            isDestoryAni = false;
            isBreaked = false;
            isFirstBreaked = false;
        }

        public bool OnDisruptBlock(bool isFirstBreak)
        {
            if (isFirstBreak)
            {
                // Stays set until InitBeforeCheck, even when later hits come without the
                // first-break flag.
                isBreaked = true;
            }
            // With blockingCnt of 2 the first hit goes to 1, keeps a normal block and queues the
            // layer animation; the hit that reaches 0 marks the block for destruction. The return
            // is true when the block is destroyed.
            currBlockingCnt--;
            // Once the count is zero or below, every further hit takes this branch and returns
            // true.
            if (currBlockingCnt > 0)
            {
                savingBlockType = OnBlockType.NormalBlock;
                isLayer2Ani = true;
                return false;
            }
            else
            {
                isDestoryAni = true;
                savingBlockType = OnBlockType.None;
                return true;
            }
        }

        public bool BreakLayerBlock(bool isFirstBreak)
        {
            if (isFirstBreak)
            {
                // Repeated first-break calls within one check return true without doing the work
                // again.
                if (isFirstBreaked)
                    return true;

                isFirstBreaked = true;
                // A pending layer animation is played and cleared, then the block reports true.
                if (isLayer2Ani)
                {
                    StartCoroutine(AnimBreakBlock());
                    isLayer2Ani = false;
                    return true;
                }
                else if (savingBlockType == OnBlockType.None)
                {
                    // A block whose final hit set savingBlockType to None returns false on this
                    // path.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // Outside the first-break path, the result is true only when a crack animation was
                // pending, so a fully broken or unhit block returns false.
                if (isLayer2Ani)
                {
                    StartCoroutine(AnimBreakBlock());
                    isLayer2Ani = false;
                    return true;
                }
                else
                    return false;
            }
        }

        private IEnumerator AnimBreakBlock()
        {
            transform.DOComplete();
            // Shakes for 0.3 s with strength 20 and vibrato 100, then waits 0.5 s before the
            // particle fires.
            transform.DOShakePosition(0.3f, 20, 100, 90, false, true);
            yield return new WaitForSeconds(0.5f);
            Singleton<BoardParticlePool>.Instance.FireParticle(BoardParticleType.Layer2_Effect, this.transform.position, shapeID);
            // 뿌지직 파티클
            frontImage.transform.DOScale(0, 0.4f).SetEase(Ease.InOutBack, 1.3f);
            // The 0.4 s shrink runs alongside this fade; the routine waits only for the fade.
            yield return frontImage.DOFade(0, 0.4f).WaitForCompletion();
        }
    }
}
