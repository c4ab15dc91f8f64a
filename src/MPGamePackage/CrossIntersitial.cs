/*
 * Full-screen cross-promotion interstitial built from an IntersitialModel. BindResources accepts
 * only a complete model, sets the close, content and play images at native size, and marks the
 * view as showable, optionally showing it at once. Showing activates the object, plays the
 * play-button tween and, on the title scene, turns off the back key. Closing turns the back key
 * back on, destroys the downloaded sprites, has the manager drop its references and destroys this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MPGamePackage
{
  using FENLEVIA;
  using FENLEVIA.Util;

  public class CrossIntersitial : MonoBehaviour {
    [SerializeField]
    private Image closeImg;
    [SerializeField]
    private Image contentImg;
    [SerializeField]
    private Image playImg;
    [SerializeField]
    private DOTweenAnimation playAni;

    IntersitialModel curInterModel;
    /// <summary>
    /// Set only after a successful bind; until then ShowIntersitial does nothing.
    /// </summary>
    protected bool canShow = false;

    public void BindResources(IntersitialModel newInterModel, bool showImmediately)
    {
      if (newInterModel == null || !newInterModel.IsAllDownloadDone())
      {
	Debug.Log("[KX] INTER MODEL CAN'T BIND!!");
	return;
      }

      curInterModel = newInterModel;
      AttachAndSetNative (closeImg, curInterModel.btn_close);
      AttachAndSetNative (contentImg, curInterModel.content);
      AttachAndSetNative (playImg, curInterModel.btn_play);

      canShow = true;

      if (showImmediately) {
	ShowIntersitial ();
      }
    }

    void AttachAndSetNative(Image img, Sprite spr)
    {
      img.sprite = spr;
      img.SetNativeSize ();
    }

    public virtual void ShowIntersitial()
    {
      if (canShow == false) {
	return;
      }

      if (Singleton< GameSceneManager >.Instance.currSceneType == SceneType.TitleScene) {
	// The back key is turned off only on the title scene, but OnPressedCloseButton turns it back
	// on in every case.
	Singleton< BackKeyManager >.Instance.isEnable = false;
      }

      gameObject.SetActive (true);
      playAni.DOPlay ();
    }

    public void OnPressedCloseButton()
    {
      Singleton< BackKeyManager >.Instance.isEnable = true;

      // The play and content sprites were created at runtime by the manager, so they are destroyed
      // here; the close sprite is loaded from Resources and left alone.
      Destroy (curInterModel.btn_play);
      Destroy (curInterModel.content);
      // The manager's Release clears its banner and interstitial references and unloads unused
      // assets.
      Singleton<CrossPromotionManager_new>.Instance.Release ();
	
      // Destroyed at once rather than at the end of the frame.
      DestroyImmediate(gameObject);
    }

    public void OnPressedIntersitial()
    {
      // Platforms other than Android and iPhone open nothing.
      if (curInterModel != null) {
	switch (Application.platform) {
	case RuntimePlatform.Android:
	  Application.OpenURL (curInterModel.andLink);
	  break;
	case RuntimePlatform.IPhonePlayer:
	  Application.OpenURL (curInterModel.iosLink);
	  break;
	}
      }
    }
  }
}
