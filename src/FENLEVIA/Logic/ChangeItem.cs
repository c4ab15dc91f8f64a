/*
 * Drives the in-game button that lets the player spend coins to replace one of the offered shapes.
 * InitChangeItem enables the button from the remaining change count. StartItemUsing makes the
 * given shapes pulse until the player either picks one through OnClickedShape or backs out through
 * OnCancelUsingItem; both paths restore the shapes via ReleaseItemUse. Picking a shape decrements
 * InGameData's change count, notifies listeners, destroys the chosen shape, subtracts
 * changeItemCost from the cached coins and saves them. Two coroutine animations decorate the icon:
 * a random idle wiggle while enabled, and a stronger loop with particles while the effect state is
 * on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using FENLEVIA.Util;
using FENLEVIA.UI;
namespace FENLEVIA.Logic
{
    /// <summary>
    /// IngameItem에 속함
    /// </summary>
    public class ChangeItem : Base.MPObject, ShapeItemInterface
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private EndCounter endCounter;
        [SerializeField]
        private Graphic[] costAreaGraphics;
        [SerializeField]
        private Text costText;
        [SerializeField]
        private Image image;
        [SerializeField]
        private Sprite commonCircle;
        [SerializeField]
        private Sprite itemEnableCircle;
        [SerializeField]
        private ParticleSystem eff_circleParticle;
        [SerializeField]
        private Image eff_fade;
        [SerializeField]
        private Transform iconTrs;
        [SerializeField]
        private Tutorial.ItemTutorial itemTutorial;
        [SerializeField]
        private InfoToast infoToast;

        /// <summary>
        /// Written by SetEnableButton and cleared by OnGameEnd; StartImpactIconCo does nothing
        /// while it is false.
        /// </summary>
        public bool curEnable { get; private set; }

        /// <summary>
        /// Set by StartItemUsing and iterated by ReleaseItemUse, so a shape click or a cancel must
        /// come after StartItemUsing.
        /// </summary>
        private Shape[] shapes;

        /// <summary>
        /// Loop condition of ChangeItemEffectRoutine, which is checked once per bounce cycle.
        /// </summary>
        private bool isEffecting;
        private Coroutine effRoutine;
        private Coroutine impactIconRoutine;

        private UserInfo userInfo_Cache;

        private Sdb.CommonSetting commonSetting;

        public override void PreInit()
        {
            base.PreInit();
            itemTutorial.PreInit();
            userInfo_Cache = GameDataManager2.userInfo_Cache;
            commonSetting = SdbInstance<Sdb.CommonSetting>.Get();
            // The cost label is filled once here from CommonSetting.
            costText.text = commonSetting.changeItemCost.ToString();
        }
        #region Action From InGame
        /// <summary>
        /// 변경횟수를 갖고 있는 InGameData에서 InitChangeItem을 호출하는 함수입니다.
        /// </summary>
        /// <param name="leftCount"></param>
        public void InitChangeItem(int leftCount)
        {
            base.Init();
            itemTutorial.Init();

            // Enables the button only when at least one change is left; this also starts or stops
            // the idle icon wiggle.
            SetEnableButton(leftCount > 0);
            eff_circleParticle.gameObject.SetActive(false);
        }

        public void OnGameEnd()
        {
            //Stop!!
            StopImpactIconCo();
            // Blocks later StartImpactIconCo calls without touching the button visuals.
            curEnable = false;
        }

        public override void Release()
        {
            base.Release();
            //Stop!!
            StopImpactIconCo();
            SetEffectButton(false);
        }

        #endregion Action From InGame


        #region Icon Action

        public void StartImpactIconCo()
        {
            if ( curEnable == false )
                return;

            // The handle is kept so StopImpactIconCo can stop this routine.
            impactIconRoutine = RestartCo(impactIconRoutine, PlayImactIconRoutine());
        }

        public void StopImpactIconCo()
        {
            if (impactIconRoutine != null)
            {
                StopCoroutine(impactIconRoutine);
                // Kills any wiggle tween in progress and resets the rotation so the icon is left
                // upright.
                iconTrs.DOKill();
                iconTrs.rotation = Quaternion.identity;
            }
        }

        private IEnumerator PlayImactIconRoutine()
        {
            var rotTime = 0.1f;

            while (true)
            {
                // Random.Range with a float bound picks a fractional pause between 5 and 10
                // seconds.
                yield return new WaitForSeconds(Random.Range(5, 10f));
                // One wiggle takes 0.05 s to reach -15 degrees, then three 0.1 s yoyo legs toward
                // 15, then 0.05 s back to 0: about 0.4 s in all.
                yield return iconTrs.DORotate(new Vector3(0, 0, -15), rotTime / 2f).SetEase(Ease.Linear).WaitForCompletion();
                yield return iconTrs.DORotate(new Vector3(0, 0, 15), rotTime).SetEase(Ease.Linear).SetLoops(3, LoopType.Yoyo).WaitForCompletion();
                yield return iconTrs.DORotate(new Vector3(0, 0, 0), rotTime / 2f).SetEase(Ease.Linear).WaitForCompletion();
                yield return null;
            }
        }

        #endregion Icon Action

        #region ChangeItem Action

        /// <summary>
        /// Shape 변경 아이템 사용 이벤트
        /// </summary>
        /// <param name="shapes"></param>
        public void StartItemUsing(Shape[] shapes)
        {
            // Idle and highlight animations stop while the player is choosing a shape.
            StopImpactIconCo();
            SetEffectButton(false);

            this.shapes = shapes;
            for (int i = 0; i < shapes.Length; i++)
            {
                // Finishes any running tweens first, so the endless pulse starts from each shape's
                // settled scale.
                shapes[i].transform.DOComplete();
                // An endless yoyo toward 0.75 scale every 0.4 s; ReleaseItemUse kills it and
                // resets the scale to one.
                shapes[i].transform.DOScale(0.75f, 0.4f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
            }

            // The first-use pointer shows only while counting and is placed 130 units right of
            // shapes[0], so shapes must not be empty here.
            if (userInfo_Cache.isItemUseFirst.val && InGameData.Instance.isCounting)
                itemTutorial.PlayChangeShapePoint(shapes[0].transform.localPosition + new Vector3(130, 0));
        }

        public void OnClickedShape(Shape shape)
        {
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.ShapeChange);
            // The count is lowered before the event fires, so listeners read the new value.
            InGameData.Instance.CurChangeCount--;
            InGameData.Instance.OnNotifyChangedChangeCount.Invoke();
            if (InGameData.Instance.isCounting)
            {
                // Using the item while counting marks it as counted and resets gameEndState to
                // None.
                InGameData.Instance.isCounted = true;
                InGameData.Instance.gameEndState = GameEndState.None;
            }
            // Shapes are restored and a running end counter stopped before the chosen shape's
            // destroy event is raised.
            ReleaseItemUse();

            Debug.Log("END COUNTER IS PLAYING: " + endCounter.IsPlaying);
            if (endCounter.IsPlaying)
            {
                endCounter.StopCounter();
            }
            shape.OnDestoryShape.Invoke(shape, true);
            // 기회가 없어지면 버튼 비활성화.
            if (InGameData.Instance.CurChangeCount <= 0)
            {
                // With no changes left the button is disabled, which also stops the idle wiggle;
                // otherwise it is re-enabled and the wiggle restarts.
                SetEnableButton(false);
            }
            else
            {
                SetEnableButton(true);
            }

            Debug.Log("AAAAAA");
            if (infoToast.isShowing)
            {
                infoToast.SkipToast();
            }
            // shp 아이템을 사용하지 않으면서 2스테이지로 넘어갈 수 있기 때문에.
            // shp 아이템 사용시에도 체크해줌.
            if (userInfo_Cache.isItemUseFirst.val)
            {
                // The first-use flag cleared here is persisted by the UserInfo save a few steps
                // later, together with the coin change.
                userInfo_Cache.isItemUseFirst.val = false;
                itemTutorial.StopTutoFinger();
            }
            SaveType<int> coin = userInfo_Cache.coin;
            // Subtracts changeItemCost from the coin value, saves the UserInfo cache, then
            // animates the scene's coin area to the new value over 0.5 s.
            coin.val -= commonSetting.changeItemCost;
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
            Singleton<GameSceneManager>.Instance.GetCurrSceneCoinArea().ChangeGoodsValue(coin.val, GoodsChangeType.CountUp, 0.5f);

        }

        public void OnCancelUsingItem()
        {
            ReleaseItemUse();

            // While counting, cancelling brings back the highlight effect; otherwise only the idle
            // wiggle resumes.
            if (InGameData.Instance.isCounting)
                SetEffectButton(true);
            else
                StartImpactIconCo();

            // Cancelling during the first-use tutorial clears and saves the flag, so neither
            // tutorial pointer, both of which are gated on it, shows again.
            if (userInfo_Cache.isItemUseFirst.val && InGameData.Instance.isCounting)
            {
                userInfo_Cache.isItemUseFirst.val = false;
                Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
                itemTutorial.StopTutoFinger();
            }
        }

        private void ReleaseItemUse()
        {
            for (int i = 0; i < shapes.Length; i++)
            {
                shapes[i].isUsingItem = false;

                shapes[i].transform.DOKill();
                shapes[i].transform.localScale = Vector3.one;
            }
        }

        #endregion ChangeItem Action

        #region ChangeItem UI
        /// <summary>
        /// True only while InGameData has at least one change left; it does not look at curEnable
        /// or the coin balance.
        /// </summary>
        public bool IsCanItemUse()
        {
            if (InGameData.Instance.CurChangeCount > 0)
            {
                return true;
            }

            return false;
        }
        public void SetEffectButton(bool isOn)
        {
            // Each call with true starts a new effect routine. Turning it off uses
            // StopAllCoroutines, which also ends the idle wiggle routine, then fades the overlay
            // out and resets icon scale and rotation.
            isEffecting = isOn;
            if (isEffecting)
            {
                StartCoroutine(ChangeItemEffectRoutine());
                Debug.Log("ISCOUNT: " + InGameData.Instance.isCounting);
                // The != false test is the same as requiring isCounting to be true.
                if (userInfo_Cache.isItemUseFirst.val && InGameData.Instance.isCounting != false)
                {
                    itemTutorial.PlayChangeButtonPoint(transform.localPosition);
                }
            }
            else
            {
                StopAllCoroutines();
                eff_circleParticle.gameObject.SetActive(false);
                GameUtil.DoTweenStop(eff_fade.transform);
                GameUtil.DoTweenStop(iconTrs);
                eff_fade.DOFade(0, 0.2f);
                eff_fade.transform.localScale = Vector3.one;
                iconTrs.localScale = Vector3.one;
                iconTrs.rotation = Quaternion.identity;
                itemTutorial.StopTutoFinger();
            }
        }

        public void SetEnableButton(bool isOn)
        {
            curEnable = isOn;
            for (int i = 0; i < costAreaGraphics.Length; i++)
            {
                // Cost-area graphics use one hex colour when enabled and another when disabled;
                // the circle image takes the disabled colour too.
                costAreaGraphics[i].color = isOn ? GameUtil.HexToColor("6D359E") : GameUtil.HexToColor("BFBFBF");
            }
            if (isOn)
            {
                image.sprite = itemEnableCircle;
                image.color = Color.white;
                StartImpactIconCo();
            }
            else
            {
                image.sprite = commonCircle;
                image.color = GameUtil.HexToColor("BFBFBF");
                StopImpactIconCo();
            }
        }

        /// <summary>
        /// Fades in the overlay, particles and endless overlay pulse once. It then repeats a
        /// bounce-and-wiggle cycle of about 1.4 s (0.05 + 0.3 + 0.05 + 0.5 s of tweens plus a 0.5 s
        /// wait) while isEffecting stays true.
        /// </summary>
        private IEnumerator ChangeItemEffectRoutine()
        {
            eff_fade.DOFade(1f, 0.2f);
            eff_circleParticle.gameObject.SetActive(true);
            eff_fade.transform.DOScale(0.8f, 0.6f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
            var rotTime = 0.1f;

            while (isEffecting)
            {
                iconTrs.DOScale(1.1f, 0.2f);
                yield return iconTrs.DORotate(new Vector3(0, 0, -20), rotTime / 2f).SetEase(Ease.Linear).WaitForCompletion();
                yield return iconTrs.DORotate(new Vector3(0, 0, 20), rotTime).SetEase(Ease.Linear).SetLoops(3 , LoopType.Yoyo).WaitForCompletion();
                yield return iconTrs.DORotate(new Vector3(0, 0, 0), rotTime / 2f).SetEase(Ease.Linear).WaitForCompletion();
                // OutBack with an overshoot of 10 gives the icon a strong spring as it returns to
                // normal size.
                yield return iconTrs.DOScale(1f, 0.5f).SetEase(Ease.OutBack, 10).WaitForCompletion();
                yield return new WaitForSeconds(0.5f);
            }
        }
        #endregion ChangeItem UI
    }
}
