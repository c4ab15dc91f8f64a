using System.Collections;
using FENLEVIA.Base;
using FENLEVIA.Logic;
using FENLEVIA.Util;

namespace FENLEVIA.GameScene
{
    public class InGameScene : SceneBase
    {
        public override IEnumerator ShowWill()
        {
            // The round is set up before the scene becomes visible.
            InGameController.Instance.StartRound();

            yield return base.ShowWill();
        }

        /// <summary>
        /// The round is saved and left, then the title shows; the back key stays off until it has.
        /// </summary>
        public override void OnPressedBackKey()
        {
            BackKeyManager.Instance.isEnable = false;
            InGameController.Instance.LeaveRound();
            Singleton<GameSceneManager>.Instance.ChangeScene(SceneType.TitleScene);
        }

        public void OnPressedCoinButton()
        {
            Singleton<PopupManager>.Instance.ShowPopup(PopupType.ShopPopup);
        }

        public void OnPressedContinueButton()
        {
            InGameController.Instance.ContinueRound();
        }
    }
}
