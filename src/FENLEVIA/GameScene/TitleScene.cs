/*
 * Runs the title screen, a SceneBase. ShowWill lets the base class finish first, then sets up the
 * play button and places the cross banner at its starting position. ShowDone starts a coroutine
 * that waits for the cross-promotion download before showing the banner. DismissDone releases the
 * play button. The buttons change to the in-game scene, open popups or show the ranking, and the
 * back key quits the application.
 */
using System.Collections;
using UnityEngine;
using FENLEVIA.Base;
using FENLEVIA.UI;
using FENLEVIA.Util;
using MPGamePackage;

namespace FENLEVIA.GameScene
{
    public class TitleScene : SceneBase
    {
        [SerializeField] private PlayButton playButton;
        [SerializeField] private CrossBanner crossBanner;

        public override IEnumerator ShowWill()
        {
            yield return base.ShowWill();

            // The play button pulses only while the title shows.
            playButton.Init();
            crossBanner.SetPrePosition();
        }

        public override void ShowDone()
        {
            base.ShowDone();
            Debug.Log("[scene] TitleScene");
            // The banner wait is started only after the scene has finished showing, and it runs as
            // a coroutine so ShowDone returns at once.
            StartCoroutine(ShowCrossBanner());
        }

        public override void DismissDone()
        {
            // Releasing the button here matches the Init call in ShowWill, and it happens before
            // the base dismiss finishes.
            playButton.Release();
            base.DismissDone();
        }

        /// <summary>
        /// The banner is bound by the cross promotion manager once its download step finished.
        /// </summary>
        IEnumerator ShowCrossBanner()
        {
            // The flag is checked once per frame, so the banner stays hidden for as long as the
            // flag stays false.
            while (!Singleton<CrossPromotionManager_new>.Instance.bannerDownloadDone)
                yield return null;

            yield return crossBanner.ShowBanner();
        }

        public void OnPressedPlayButton()
        {
            Singleton<GameSceneManager>.Instance.ChangeScene(SceneType.InGameScene);
        }

        public void OnPressedSettingButton()
        {
            Singleton<PopupManager>.Instance.ShowPopup(PopupType.SettingPopup);
        }

        public void OnPressedShopButton()
        {
            Singleton<PopupManager>.Instance.ShowPopup(PopupType.ShopPopup);
        }

        public void OnPressedRankingButton()
        {
            Singleton<GameServiceManager>.Instance.ShowHighScoreRanking();
        }

        public override void OnPressedBackKey()
        {
            Application.Quit();
        }
    }
}
