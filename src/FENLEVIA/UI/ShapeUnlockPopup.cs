/*
 * Popup that celebrates a newly unlocked shape. PreInit caches the shape table and the default
 * skin. Init reads the shape id stored in InGameData, builds blocks for it through the generator,
 * and shows them in showShape with the skin's color. ShowPopup plays a sound and every
 * congratulation particle, waits for the base show, then starts a coroutine that closes the popup
 * after 2.5 seconds. Release hands the blocks back to the pool and replaces the stored close
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FENLEVIA.Util;
using FENLEVIA.Base;
using FENLEVIA.Logic;
using FENLEVIA.Sdb;

namespace FENLEVIA.UI
{
    public class ShapeUnlockPopup : PopupBase
    {
        [SerializeField] private ShapeGenerator shapeGene;
        [SerializeField] private DynamicOnBoardBlockPool blockPool;
        [SerializeField] private Shape showShape;
        [SerializeField] private ParticleSystem[] congParticles;

        private TestDefaultSkinData defualtSkin;
        private ShapeData[] shapeDatas;

        private Coroutine waitCo;

        public override void PreInit()
        {
            base.PreInit();

            shapeDatas = SdbInstance<ShapeArray>.Get().shapes;
            defualtSkin = SdbInstance<TestDefaultSkinData>.Get();
        }

        public override void Init()
        {
            base.Init();
            
            int showShapeId = InGameData.Instance.unlockShowShapeID;
            // unlockShowShapeID is used directly as an index, so it must lie within the shapes
            // array.
            ShapeData targetData = shapeDatas[showShapeId];
            
            
            OnBoardBlock[] blocks = shapeGene.GetBlocksByShape(targetData.shapeArr, null, true);
            shapeGene.AllCancelShpaes();
            
            //튜토리얼은 Selected가 자식 Shape를 하이딩하므로 별표시 하지 않음
            showShape.InitShape(targetData.shapeArr, targetData.shapeId, blocks, defualtSkin.GetShapeColor(targetData.shapeId), false);
        }

        public override void Release()
        {
            base.Release();
            
            showShape.ReleaseShape(blockPool);
            waitCo = RestartCo(waitCo, null);
        }

        public override IEnumerator ShowPopup()
        {
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.BuyCharacter);
            
            for (int i = 0; i < congParticles.Length; i++)
            {
                congParticles[i].Play();
            }

            yield return base.ShowPopup();

            // The close timer starts only after the base show animation has finished.
            waitCo = RestartCo(waitCo, WaitForClose());
        }

        private IEnumerator WaitForClose()
        {
            yield return new WaitForSeconds(2.5f);
            
            // Closes through the same path as the close button, so Release runs and returns the
            // blocks.
            OnPressedCloseButton();
        }
    }
}
