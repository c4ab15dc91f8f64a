/*
 * Runs popup UI as a stack: each shown popup is pushed with a dimming layer behind it, and only
 * the top popup can be hidden. Requests marked as queued are held while any popup is open and are
 * shown once the stack empties. isTransition blocks new show and hide requests while an animation
 * runs. Dimming overlays come from an ObjectPool and sit on their own stack, with at most one per
 * open popup. A separate loading popup runs outside the stack and hides itself after a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FENLEVIA.Base;
using FENLEVIA.UI;
using FENLEVIA.Util;
using FENLEVIA.Logic;
using FENLEVIA.Sdb;

namespace FENLEVIA
{
    [Serializable] public class PopupDictionary : SerializableDictionary<PopupType, PopupBase> { }

    public class PopupManager : Singleton<PopupManager>
    {
        [SerializeField] PopupDictionary popupDic;
        [SerializeField] Dimming dimmingPrefab;
        [SerializeField] PopupBase loadingPopup;
        [SerializeField] CanvasScaler scaler;
        public Transform coinPopupTrs;

        public Stack<PopupType> popupStack { get; private set; }
        public Queue<PopupType> popupQueue { get; private set; }
        /// <summary>
        /// 팝업의 전환간 애니메이션이 끝나지 않았을 경우, 다음 팝업을 열 수 없도록 제한하기 위한 변수
        /// </summary>
        bool isTransition;

        ObjectPool<Dimming> dimmingPool;
        Stack<Dimming> dimmingStack;

        Dictionary<PopupType, Coroutine> loadContentRoutines = new Dictionary<PopupType, Coroutine>();

        CommonSetting commonSetting;
        ShapeGenerator shapeGene;

        public void InitPopupManager()
        {
            scaler.matchWidthOrHeight = GameUtil.GetScaleMatch();
            commonSetting = SdbInstance<CommonSetting>.Get();
            popupStack = new Stack<PopupType>();
            popupQueue = new Queue<PopupType>();
       
            dimmingPool = new ObjectPool<Dimming>(dimmingPrefab, "Dimming", this.transform, popupDic.Count, 4, true);
            dimmingStack = new Stack<Dimming>();

            foreach (var item in popupDic)
            {
                item.Value.PreInit();
            }
            // This key is added after the PreInit loop, so the shared ShopPopup object is
            // pre-initialised only once. Both keys then point to the same PopupBase. If
            // ShopLackPopup were already in the inspector map, Add would throw.
            popupDic.Add(PopupType.ShopLackPopup, popupDic[PopupType.ShopPopup]);

            loadingPopup.PreInit();
            isTransition = false;
            // InGameController.Instance and its shapeGenerator must exist by now, because
            // ShowPopup calls into shapeGene.
            shapeGene = InGameController.Instance.shapeGenerator;
        }

        #region Show Or Hide Popup     

        /// <param name="isQueued">팝업이 열려있는 동안 다른 팝업 요청시 true로 한다.</param>
        public void ShowPopup(PopupType showingPopup, bool isQueued = false)
        {
            Debug.Log("SHOW PopUP: " + showingPopup.ToString());
            if (!IsInPopupDic(showingPopup))
            {
                Debug.LogError("This PopupType is Not Impl!!");
                return;
            }
            //최상단 팝업이 있어서 isQueued가 true라면 열지 않는다, isQueued가 false라면 중복여부와 isTransition을 체크한다.
            if (isQueued) { if (popupStack.Count > 0) { popupQueue.Enqueue(showingPopup); return; }  }
            else { if (IsOverlapPopup(showingPopup)) { return; } if (isTransition) { return; } }

            shapeGene.AllCancelShpaes();
            StartCoroutine(ShowPopupRoutine(showingPopup));
        }

        IEnumerator ShowPopupRoutine(PopupType showingPopup)
        {       
            isTransition = true;
            // The popup is pushed before its animation, so IsOverlapPopup and OnPressedBackKey
            // already see it while it animates in.
            popupStack.Push(showingPopup);
            PushDimming();

            // One PopupBase can serve several keys, such as ShopPopup and ShopLackPopup, so the
            // title is set from the requested type.
            if (popupDic[showingPopup] is ITitleEditablePopup)
                (popupDic[showingPopup] as ITitleEditablePopup).SetTitle(showingPopup);

            yield return popupDic[showingPopup].ShowPopup(); 
            
            // Content loading starts only after the show animation. The coroutine is stored per
            // type so that HidePopupRoutine can stop it.
            if (popupDic[showingPopup] is ILoadContentPopup)
                loadContentRoutines[showingPopup] = StartCoroutine((popupDic[showingPopup] as ILoadContentPopup).WaitforContent());

            isTransition = false;
        }

        /// <summary>
        /// 최상단 팝업의 뒤로가기 키 서버스는 자식클래스에 의해서 Override될 것이다.
        /// </summary>
        public void OnPressedBackKey()
        {
            if (popupStack.Count == 0) { return; }
            if (isTransition) { return; }

            popupDic[popupStack.Peek()].OnPressedBackKey();
        }

        /// <summary>
        /// HidePopup 폼드에 의해서 나중에 호출될 것이다.
        /// </summary>
        public void PopHidePopup()
        {
            Debug.Log("POP HIDE");
            if (popupStack.Count == 0) { return; }
            if (isTransition) { return; }

            // Only the top popup is hidden, and it stays on the stack until its hide animation
            // ends.
            PopupType popType = popupStack.Peek();

            StartCoroutine(HidePopupRoutine(popType));
        }

        IEnumerator HidePopupRoutine(PopupType hidingPopup)
        {
            isTransition = true;

            Coroutine loadContentRoutine;
            if (loadContentRoutines.TryGetValue(hidingPopup, out loadContentRoutine) && loadContentRoutine != null)
                StopCoroutine(loadContentRoutine);

            yield return popupDic[hidingPopup].HidePopup();
            popupStack.Pop();

            isTransition = false;

            // When the last popup closes while requests are queued, its dimming is kept for reuse.
            // For example, with stack [A] and queue [B], hiding A leaves 0 popups and 1 dimming. B
            // is then pushed, making 1 and 1, so PushDimming adds nothing.
            if (popupStack.Count == 0 && popupQueue.Count > 0)
            {
                PopupType pop = popupQueue.Dequeue();
                // isTransition is cleared above before this call; otherwise this ShowPopup would
                // return early and the dequeued popup would be lost.
                ShowPopup(pop);
            }
            else { PopDimming(); }
        }
        #endregion

        #region Dimming stack
        void PushDimming()
        {
            // Returns when a dimming carried over from a closed popup already covers the new one,
            // so there is never more than one dimming per popup.
            if (dimmingStack.Count == popupStack.Count)
                return;
            
            Dimming push = dimmingPool.Pop(true);
            push.Init();
            push.ShowDimming();
            dimmingStack.Push(push);            
        }

        void PopDimming()
        {
            Dimming pop = dimmingStack.Pop();
            pop.HideDimming();
            dimmingPool.Push(pop, true);        
        }
        #endregion

        #region Method 

        bool IsInPopupDic(PopupType checkType)
        {
            foreach (var item in popupDic)
            {
                if (checkType == item.Key)
                {
                    return true;
                }
            }
            return false;
        }

        bool IsOverlapPopup(PopupType checkType)
        {
            foreach (var popType in popupStack)
            {
                //같은 타입 일때 스킵
                if (popType == checkType)
                    return true;

                //특정화된 상점팝업는 게임내에서 스타이유로 계속 열리지는 않는다,
                //스타 파밍 대신 상점 파밍인데, 상점이 열린상태에서 스타이유로 팝업은 더이상 뜨지 않는다.
                if (popType == PopupType.ShopPopup && checkType == PopupType.LackStarPopup)
                    return true;
            }

            return false;
        }

        public void ShowLoadingPopup()
        {
            // Stops any show coroutine that is still running before starting a new one. Each call
            // also schedules another timed hide.
            loadingPopupRoutine = RestartCo(loadingPopupRoutine, loadingPopup.ShowPopup());
            // The loading popup hides itself after loadingPopupDuration seconds. HideLoadingPopup
            // cancels pending invokes, so hiding it earlier by hand prevents a second hide.
            Invoke("HideLoadingPopup", commonSetting.loadingPopupDuration);
            isShowLoading = true;
        }

        Coroutine loadingPopupRoutine;
        bool isShowLoading;
        public void HideLoadingPopup()
        {
            //아직 숨겨질게 없다.
            if (!isShowLoading) { return; }

            Debug.Log("HIDE POPUP");
            isShowLoading = false;

            CancelInvoke("HideLoadingPopup");

            if (loadingPopupRoutine != null)
            {
                StopCoroutine(loadingPopupRoutine);
            }

            // The hide coroutine is not stored, so a later ShowLoadingPopup does not stop it.
            StartCoroutine(loadingPopup.HidePopup());
        }

        public PopupBase GetPopup(PopupType popupType)
        {
            if (!IsInPopupDic(popupType))
            {
                return null;
            }
            return popupDic[popupType];
        }

        protected Coroutine RestartCo(Coroutine stopCo, IEnumerator startCo)
        {
            if (stopCo != null)
            {
                StopCoroutine(stopCo);
                // This clears only the local parameter; the caller replaces its own field with the
                // return value.
                stopCo = null;
            }

            if (startCo != null)
            {
                return StartCoroutine(startCo);
            }
            // Returns null when there is nothing to start, and the caller stores that null.
            return null;
        }
        #endregion

    }
}
