/*
 * Keeps at most one of two gradient backgrounds visible: the title one in TitleScene and the
 * in-game one in InGameScene. For any other scene type, both are hidden.
 */
using UnityEngine;
using FENLEVIA.Util;

namespace FENLEVIA
{
    /// <summary>
    /// Shows the background of the current scene.
    /// </summary>
    public class BackGroundManager : MonoBehaviour
    {
        [SerializeField] private RuntimeGradient titleBG;
        [SerializeField] private RuntimeGradient inGameBG;

        void Awake()
        {
            // Both gradients are prepared on Awake, before the first UpdateBG switches between
            // them.
            titleBG.PreInit();
            inGameBG.PreInit();
        }

        public void UpdateBG(SceneType sceneType)
        {
            titleBG.gameObject.SetActive(sceneType == SceneType.TitleScene);
            inGameBG.gameObject.SetActive(sceneType == SceneType.InGameScene);
        }
    }
}
