/*
 * Defines a board block that, when destroyed, also destroys the cells in a line on each side of
 * its own position, along with the interface that such spreading blocks share. On init the block
 * takes its sprite and particle gradient from SkinManager by shape ID. When deactivated, it greys
 * its front material through an HSLA shader property. Breaking plays a spin, a particle burst and
 * a scale pulse before handing over to the base break routine. OnDestoryBlock is guarded by
 * isUsed, so a chain of explosions triggers each block only once per initialisation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using FENLEVIA.Util;
using FENLEVIA.Sdb;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// Interface for blocks whose destruction spreads to other cells; implementations check isUsed
    /// first so they run only once.
    /// </summary>
    public interface IDestorySpecialBlock
    {
        bool isUsed { get; set; }
        void OnDestoryBlock(GameBoard gameBoard, IntVec2 boardSize, IntVec2 basePos, BoomDir boomDir);
    }

    public class BoomBlock : OnBoardBlock, IDestorySpecialBlock
    {
        public bool isUsed { get; set; }

        public Animator ani;
        public Image blockFade;
        public Image frontImage;
        public ParticleSystem ps;
        public bool isAnimated;
        /// <summary>
        /// Cached from ps in PreInit; InitOnBoardBlock writes the per-shape start gradient into it.
        /// </summary>
        private ParticleSystem.MainModule module;
        private Material hsvMat;

        public override void PreInit()
        {
            base.PreInit();
            module = ps.main;
            // Both branches of ActivateBlock write _HSLAAdjust on this material, so PreInit must
            // run before any activation.
            hsvMat = frontImage.material;
        }

        public override void InitOnBoardBlock(int shapeID, Color shapeColor)
        {
            base.InitOnBoardBlock(shapeID, shapeColor);
            Sprite sprite = Singleton<SkinManager>.Instance.GetBlockSkin(OnBlockType.BoomBlock, shapeID);
            blockFade.color = blockBG.color;
            blockFade.gameObject.SetActive(false);
            frontImage.sprite = sprite;
            // Cleared here so a pooled block can explode again after it is reused.
            isUsed = false;
            isAnimated = false;
            CustomGradient cg = Singleton<SkinManager>.Instance.GetGradient(shapeID);
            module.startColor = new ParticleSystem.MinMaxGradient(cg.startColor, cg.endColor);
        }
        public override void ReleaseBlock()
        {
            base.ReleaseBlock();
            frontImage.transform.rotation = Quaternion.identity;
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
                // Tweens the second HSLA component to -1 over changeTime, while activation snaps
                // the whole vector back to zero at once.
                hsvMat.DOVector(new Vector4(0, -1, 0, 0), "_HSLAAdjust", changeTime);
            }
        }

        public override IEnumerator BreakBlock( Action Complete = null)
        {
            StopIdleEffect();
            frontImage.transform.rotation = Quaternion.identity;
            blockFade.gameObject.SetActive(true);
            blockFade.transform.localScale = Vector2.one;
            blockFade.color = new Color(blockFade.color.r, blockFade.color.g, blockFade.color.b, 1f);
            blockFade.DOFade(0, 0.5f);
            blockFade.transform.DOScale(2, 0.5f);
            // Waits only for the 1-second, 540-degree spin; the fade and double-scale tweens above
            // run alongside it without being awaited.
            yield return frontImage.transform.DORotate(new Vector3(0, 0, -540), 1f, RotateMode.FastBeyond360);
            Singleton<BoardParticlePool>.Instance.FireParticle(BoardParticleType.Boom_Effect, this.transform.position, shapeID);
            yield return frontImage.transform.DOScale(1.3f, 0.6f).WaitForCompletion();
            yield return frontImage.transform.DOScale(1f, 0.4f).WaitForCompletion();
            // The base break runs only after both scale steps finish, and the fade overlay is
            // hidden once it returns.
            yield return base.BreakBlock(Complete);
            blockFade.gameObject.SetActive(false);
        }

        public void OnDestoryBlock(GameBoard gameBoard, IntVec2 boardSize, IntVec2 basePos, BoomDir boomDir)
        {
            // Stops a second explosion from re-triggering this block when another blast's
            // DestroyBlock reaches it.
            if (isUsed) return;

            gameBoard.specialBlockCount++;
            isUsed = true;
            IntVec2 boomPos = new IntVec2(0, 0);
            if (boomDir == BoomDir.Width || boomDir == BoomDir.Both)
            {
                // Width and Both keep x fixed and vary y: step i hits the cell i+1 above and i+1
                // below. For example, basePos (3,4) with boardSize.y 8 targets (3,5) to (3,12) and
                // (3,3) to (3,-4).
                for (int i = 0; i < boardSize.y; i++)
                {
                    boomPos = new IntVec2(basePos.x, basePos.y + i + 1);
                    gameBoard.DestroyBlock(boomPos, false, false, false);
                    boomPos = new IntVec2(basePos.x, basePos.y - i - 1);
                    gameBoard.DestroyBlock(boomPos, false, false, false);
                }
            }
            if (boomDir == BoomDir.Height || boomDir == BoomDir.Both)
            {
                // Height and Both keep y fixed and vary x over boardSize.x steps each way, passing
                // true as the first DestroyBlock flag where the other loop passes false.
                for (int i = 0; i < boardSize.x; i++)
                {
                    boomPos = new IntVec2(basePos.x + i + 1, basePos.y);
                    gameBoard.DestroyBlock(boomPos, true, false, false);
                    boomPos = new IntVec2(basePos.x - i - 1, basePos.y);
                    gameBoard.DestroyBlock(boomPos, true, false, false);
                }
            }
        }
    }
}
