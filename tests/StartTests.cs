/*
 * Tests startup on the title scene, moving between title and in-game scenes, saved settings, popup
 * stacking and queueing, the back key, app pause and sound timing. Every check goes through a
 * Driver and its log lines or through live scene objects found by type and name. Since takes the
 * log count recorded before an action, so checks cover only lines written after it. Calling
 * Game.Start again with the same prefs string acts as a restart that reads the earlier save.
 */
using System.Linq;
using Example;
using FENLEVIA;
using FENLEVIA.Base;
using FENLEVIA.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// The log line for the button click sound; tests check it is there or not to tell whether
        /// the click sound played.
        /// </summary>
        const string Click = "[sound] PlayOneShot ButtonClick";
        /// <summary>
        /// Seven empty rows of eight cells. Tests append a nearly full eighth row so that row can
        /// be recognised later.
        /// </summary>
        static readonly string[] emptyBoard = Enumerable.Repeat("........", 7).ToArray();

        static T Named<T>(string name) where T : Component
        {
            // Unity's FindObjectsOfType skips inactive objects; First throws if no active
            // component has the name.
            return Object.FindObjectsOfType<T>().First(c => c.name == name);
        }

        static SceneType Scene()
        {
            return Object.FindObjectOfType<GameSceneManager>().currSceneType;
        }

        static PopupManager Popups()
        {
            return Object.FindObjectOfType<PopupManager>();
        }

        /// <summary>Log lines from index on.</summary>
        static string[] Since(Driver d, int index)
        {
            return d.log.Skip(index).ToArray();
        }

        [Fact]
        public void GameStartsOnTitleWithMusicAndSavedCoins()
        {
            // The last argument to SavedRound is the saved coin count, which the title screen must
            // show as "345".
            var d = Game.Start(Game.SavedRound(emptyBoard.Append("NNNNNNN.").ToArray(), new[] { 0, 1, 4 }, 345));

            Assert.Contains("[scene] TitleScene", d.log);
            Assert.Contains("[sound] Play Main", d.log);
            Assert.Equal(SceneType.TitleScene, Scene());
            Assert.Equal("345", Named<Text>("TitleCoinAreaText").text);
        }

        [Fact]
        public void PlayOpensInGameAndBackSavesRoundAndReturnsToTitle()
        {
            var d = Game.Start(Game.SavedRound(emptyBoard.Append("NNNNNNN.").ToArray(), new[] { 0, 1, 4 }));
            Assert.Null(d.Press("PlayButton"));
            d.Wait(1.5f);
            Assert.Equal(SceneType.InGameScene, Scene());

            // A second back while the scene leaves does nothing.
            d.Back();
            // The second Back comes while the scene is still changing. The title log line
            // appearing only twice (once at start, once on return) shows it did nothing.
            d.Back();
            d.Wait(1.5f);
            Assert.Equal(SceneType.TitleScene, Scene());
            Assert.Equal(2, d.log.Count(l => l == "[scene] TitleScene"));

            // The round left by back is the one play continues.
            Assert.Null(d.Press("PlayButton"));
            d.Wait(1.5f);
            // The appended "NNNNNNN." row is still there, so leaving with back kept the round for
            // the next play.
            Assert.Contains("NNNNNNN.", d.Board());
        }

        [Fact]
        public void SettingsShowSavedTogglesAndSfxOffSilencesClickAcrossRestart()
        {
            string prefs = Game.NewPrefs();
            var d = Game.Start(prefs);
            Assert.Null(d.Press("SettingButton"));
            Assert.Contains(Click, d.log);
            d.Wait(1);
            Assert.True(Named<Toggle>("SfxToggle").isOn);
            Assert.Null(d.Toggle("SfxToggle", false));
            // Counted after the toggle, so only the close-button press is checked for a click
            // sound.
            int from = d.log.Count;
            Assert.Null(d.Press("SettingCloseButton"));
            d.Wait(1);
            Assert.DoesNotContain(Click, Since(d, from));

            // A restart with the same prefs: the first press is already silent, the music toggle
            // stays on and the main music still plays.
            d = Game.Start(prefs);
            Assert.Null(d.Press("SettingButton"));
            d.Wait(1);
            Assert.DoesNotContain(Click, d.log);
            Assert.False(Named<Toggle>("SfxToggle").isOn);
            Assert.True(Named<Toggle>("BgmToggle").isOn);
            Assert.Contains("[sound] Play Main", d.log);
        }

        [Fact]
        public void SecondPopupOpensOnTopWithOwnDimmingAndBackClosesTop()
        {
            var d = Game.Start();
            Assert.Null(d.Press("SettingButton"));
            d.Wait(1);
            // The popup already open is refused.
            Assert.Null(d.Press("SettingButton"));
            d.Wait(1);
            Assert.Single(Popups().popupStack);
            Assert.Single(Object.FindObjectsOfType<Dimming>());

            Assert.Null(d.Press("ShopButton"));
            d.Wait(1);
            // Top popup first: the shop lies over the settings popup.
            Assert.Equal(new[] { PopupType.ShopPopup, PopupType.SettingPopup }, Popups().popupStack);
            // Each popup lies above its own dimming, which lies above the popup below.
            Transform layer = Popups().transform;
            // Children of the popup layer in sibling order, which Unity UI draws from back to
            // front. Only active dimmings and the two popups are kept.
            string[] order = Enumerable.Range(0, layer.childCount).Select(i => layer.GetChild(i).gameObject)
                .Where(g => g.name == "Dimming" ? g.activeSelf : g.name == "SettingPopup" || g.name == "ShopPopup")
                .Select(g => g.name).ToArray();
            Assert.Equal(new[] { "Dimming", "SettingPopup", "Dimming", "ShopPopup" }, order);

            d.Back();
            d.Wait(1);
            Assert.Equal(new[] { PopupType.SettingPopup }, Popups().popupStack);
            // Back closes only the top popup and its dimming; the scene stays on the title.
            Assert.Single(Object.FindObjectsOfType<Dimming>());
            Assert.Equal(SceneType.TitleScene, Scene());
        }

        [Fact]
        public void QueuedPopupWaitsUntilNoneIsOpen()
        {
            var d = Game.Start();
            Assert.Null(d.Press("SettingButton"));
            d.Wait(1);
            // As a shape unlock asks while another popup is open.
            Popups().ShowPopup(PopupType.ShopPopup, true);
            d.Wait(1);
            Assert.Equal(new[] { PopupType.SettingPopup }, Popups().popupStack);

            d.Back();
            d.Wait(1);
            Assert.Equal(new[] { PopupType.ShopPopup }, Popups().popupStack);
            Assert.Empty(Popups().popupQueue);
            Assert.Single(Object.FindObjectsOfType<Dimming>());
        }

        [Fact]
        public void BackOnTitleQuits()
        {
            var d = Game.Start();
            d.Back();
            Assert.True(Host.quitRequested);
            Assert.Contains("[app] Quit", d.log);
        }

        [Fact]
        public void LeavingTheAppPausesTheMusicAndRecordsWhenItLeft()
        {
            string prefs = Game.NewPrefs();
            var d = Game.Start(prefs);
            // Taken a second before the pause, so the saved leave time must be at or after it.
            System.DateTime before = System.DateTime.Now.AddSeconds(-1);
            d.Pause(true);
            Assert.Contains("[sound] Pause Main", d.log);
            AdInfo saved = Game.Saved<AdInfo>(prefs, DataType.AdInfo);
            Assert.True(saved.isFocusOuted.val);
            Assert.True(saved.outDateTime.val >= before);

            d.Pause(false);
            Assert.Contains("[sound] UnPause Main", d.log);
            Assert.False(Game.Saved<AdInfo>(prefs, DataType.AdInfo).isFocusOuted.val);
        }

        [Fact]
        public void ClickIsSilentWhenTheFingerLeavesBeforeRelease()
        {
            var d = Game.Start();
            int from = d.log.Count;
            var button = Named<ButtonBase>("SettingButton");
            // Down, exit, then up: the finger leaves before release, so no click is logged.
            button.OnPointerDown(new PointerEventData());
            button.OnPointerExit(new PointerEventData());
            button.OnPointerUp(new PointerEventData());
            d.Wait(0.5f);
            Assert.Equal(0, Since(d, from).Count(l => l == Click));
        }

        [Fact]
        public void DelayedEffectPlaysLater()
        {
            var d = Game.Start();
            int from = d.log.Count;
            // Delay of 0.5 s: not logged after 0.3 s, logged by 0.8 s.
            Object.FindObjectOfType<SoundManager>().PlayEffect(EffectSound.GetStar, 0.5f);
            d.Wait(0.3f);
            Assert.DoesNotContain("[sound] PlayOneShot GetStar", Since(d, from));
            d.Wait(0.5f);
            Assert.Contains("[sound] PlayOneShot GetStar", Since(d, from));
        }
    }
}
