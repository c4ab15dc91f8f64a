using UnityEngine;
using FENLEVIA.Util;

namespace FENLEVIA
{
    /// <summary>
    /// The Android back key goes to the top popup when one is open, otherwise to the current scene.
    /// </summary>
    public class BackKeyManager : Singleton<BackKeyManager>
    {
        public bool isEnable = true;

        void Update()
        {
            if (!isEnable || !Input.GetKeyDown(KeyCode.Escape))
                return;

            if (Singleton<PopupManager>.Instance.popupStack.Count > 0)
                Singleton<PopupManager>.Instance.OnPressedBackKey();
            else
                Singleton<GameSceneManager>.Instance.GetCurrScene().OnPressedBackKey();
        }
    }
}
