/*
 * Switches, one at a time, between scene objects held in a serialized SceneType-to-SceneBase map.
 * ChangeScene ignores a request made during a transition or a request for the current scene. The
 * first call, made from SceneType.None, only shows the target scene. Later calls run the current
 * scene's dismiss animation, update the background and then show the new scene. isTransition stays
 * set for the whole coroutine, so overlapping requests are dropped, not queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FENLEVIA.Util;
using FENLEVIA.UI;
using FENLEVIA.Logic;
using FENLEVIA.Base;

namespace FENLEVIA
{
    /// <summary>
    /// A closed, [Serializable] subclass of the generic dictionary, so that the field below has a
    /// concrete type for Unity's serializer.
    /// </summary>
    [Serializable] public class SceneDictionary : SerializableDictionary<SceneType, SceneBase> { }

    public class GameSceneManager : Singleton<GameSceneManager>
    { 
        [SerializeField] SceneDictionary sceneDic;
        /// <summary>
        /// 씬의 전환간 애니메이션이 끝나지 않았을 경우, 씬을 다시 전환할 수 없도록 하기 위한 불리언 변수 
        /// </summary>
        bool isTransition;
        public SceneType currSceneType { get; private set; }
        [SerializeField] BackGroundManager bgManager;

        public void InitSceneManager()
        {
            isTransition = false;
            currSceneType = SceneType.None;

            foreach(var item in sceneDic)
            {
                item.Value.PreInit();

                // Each scene object needs a CanvasScaler; otherwise GetComponent returns null and
                // this line throws.
                item.Value.GetComponent<CanvasScaler>().matchWidthOrHeight = GameUtil.GetScaleMatch();
            }
        }

        public void ChangeScene(SceneType newSceneType)
        {                   
            if (isTransition) { return; }
            if (newSceneType == currSceneType) { return; }

            if (currSceneType == SceneType.None)
            {
                StartCoroutine(ShowFirstScene(newSceneType));
                return;
            }

            StartCoroutine(ChangeSceneRoutine(newSceneType));
        }

        IEnumerator ShowFirstScene(SceneType firstSceneType)
        {
            isTransition = true;

            SceneBase firstScene = sceneDic[firstSceneType];
            bgManager.UpdateBG(firstSceneType);
            // currSceneType is set before ShowWill yields, so GetCurrScene already returns the new
            // scene while its show animation runs.
            currSceneType = firstSceneType;

            yield return firstScene.ShowWill();
            firstScene.ShowDone();

            isTransition = false;
        }

        IEnumerator ChangeSceneRoutine(SceneType newSceneType)
        {
            isTransition = true;

            SceneBase curScene = sceneDic[currSceneType];
            SceneBase newScene = sceneDic[newSceneType];

            yield return curScene.DimissWill();
            // The background changes after the old scene's dismiss animation finishes and before
            // its DismissDone runs.
            bgManager.UpdateBG(newSceneType);
            curScene.DismissDone();

            currSceneType = newSceneType;

            // The back key is disabled only while the new scene's show animation runs, and it is
            // turned back on before ShowDone.
            BackKeyManager.Instance.isEnable = false;
            yield return newScene.ShowWill();
            BackKeyManager.Instance.isEnable = true;
            newScene.ShowDone();            

            isTransition = false;
        }

        public SceneBase GetCurrScene()
        {
            // Before the first ChangeScene, currSceneType is None. If None is not a key in
            // sceneDic, this lookup throws KeyNotFoundException.
            return sceneDic[currSceneType];
        }

        public CoinArea GetCurrSceneCoinArea()
        {
            return GetCurrScene().coinArea;
        }
    }
}
