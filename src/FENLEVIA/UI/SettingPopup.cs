/*
 * Settings popup. It writes the app version once in PreInit, copies the SFX and BGM flags from
 * SoundManager into the toggles on each Init, and sends toggle changes back to SoundManager.
 */
using UnityEngine;
using UnityEngine.UI;
using FENLEVIA.Base;
using FENLEVIA.Util;

namespace FENLEVIA.UI
{
    public class SettingPopup : PopupBase
    {
        [SerializeField] private Toggle sfxToggle;
        [SerializeField] private Toggle bgmToggle;
        [SerializeField] private Text versionText;
        
        public override void PreInit()
        {
            base.PreInit();

            versionText.text = "Ver. " + Application.version;
        }
        
        public override void Init()
        {
            base.Init();

            // Setting isOn raises the toggle's change event when the value differs, which calls
            // the handlers below with the stored value.
            sfxToggle.isOn = Singleton<SoundManager>.Instance.isSFXOn;
            bgmToggle.isOn = Singleton<SoundManager>.Instance.isBGMOn;
        }

        public void OnToggleChangedSFX(bool isOn)
        {
            Singleton<SoundManager>.Instance.SetSound(SoundType.SFX, isOn);
            // The click plays after SetSound, so it runs under the SFX setting just chosen.
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.ButtonClick);
        }

        public void OnToggleChangedBGM(bool isOn)
        {
            Singleton<SoundManager>.Instance.SetSound(SoundType.Bgm, isOn);
        }
    }
}
