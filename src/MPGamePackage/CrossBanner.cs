/*
 * Shows a cross-promotion banner from a BannerModel. BindResources accepts only a complete model,
 * sets the background and icon sprites at native size, and points the button at the store link for
 * the running platform. SetPrePosition activates the object and restores the saved anchored
 * position, then ShowBanner slides the banner in from the left and starts a looping icon hop.
 * SetPrePosition must run before ShowBanner, because it caches the RectTransform that ShowBanner
 * moves.
 */
namespace MPGamePackage
{
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;
  using DG.Tweening;


  public class CrossBanner : MonoBehaviour
  {
    [SerializeField]
    private Image bg;
    [SerializeField]
    private Image appIcon;
    private BannerModel defaultBanner;
    [SerializeField]
    private Button button;
    private string bannerLink;
    private BannerModel curBannerModel;
    private Coroutine iconAni;
    private RectTransform rectTrs;
    private Vector2 oriAnchoredPos;

    public void BindResources(BannerModel newBannerModel)
    {
      if (newBannerModel == null || !newBannerModel.IsAllDownloadDone())
      {
	Debug.Log("[KX] BANNER MODEL IS NOT BIND!!");
	return;
      }

      curBannerModel = newBannerModel;
      AttachToBanner(curBannerModel);
    }

    public void SetPrePosition()
    {
      gameObject.SetActive (true);

      // The RectTransform and its starting position are cached on the first call only, so every
      // later call restores that first position.
      if (rectTrs == null) {
	rectTrs = GetComponent<RectTransform> ();
	oriAnchoredPos = rectTrs.anchoredPosition;
      }

      rectTrs.anchoredPosition = oriAnchoredPos;

      Transform appIconTrs = appIcon.transform;
      // Puts the icon at x 92, y 0 in local space, the resting height for the hop animation.
      appIconTrs.localPosition = new Vector3 (92f, 0);
    }

    public virtual IEnumerator ShowBanner()
    {
      // Without a bound model there is nothing to show, and the banner stays where SetPrePosition
      // left it.
      if (curBannerModel == null) {
	yield break;
      }
      
      // Starts 960 units to the left and slides to x 0 over 0.4 s, waiting for the tween to
      // finish.
      rectTrs.anchoredPosition = new Vector2 (-960f, rectTrs.anchoredPosition.y);
      yield return rectTrs.DOAnchorPosX (0f, 0.4f).WaitForCompletion ();

      // Stops any earlier icon loop, so showing the banner again does not run two loops.
      if (iconAni != null) {
	StopCoroutine (iconAni);
      }

      iconAni = StartCoroutine (PlayAppIconAni ());

      yield return null;
    }

    void AttachToBanner(BannerModel bm)
    {
      // Clears old listeners, so a rebind opens only one link per tap. On platforms other than
      // Android and iPhone, no listener is added.
      button.onClick.RemoveAllListeners ();
      switch (Application.platform) {
      case RuntimePlatform.Android:
	button.onClick.AddListener (() => OnPressedCrossBanner (bm.andLink));
	break;
      case RuntimePlatform.IPhonePlayer:
	button.onClick.AddListener (() => OnPressedCrossBanner (bm.iosLink));
	break;
      }

      // Banner Background
      bg.sprite = bm.bannerBG;
      bg.SetNativeSize();

      // App Icon
      appIcon.sprite = bm.appIcon;
      appIcon.SetNativeSize();
    }

    IEnumerator PlayAppIconAni ()
    {
      var iconTrs = appIcon.transform;

      // Each cycle lifts the icon to y 110 in 0.3 s, bounces it back to 0 in 0.7 s, then rests for
      // 5 s. The loop repeats while the component stays enabled.
      while (enabled) {
	yield return iconTrs.DOLocalMoveY (110f, 0.3f).WaitForCompletion ();
	yield return iconTrs.DOLocalMoveY (0, 0.7f)
	  .SetEase(Ease.OutBounce, 2f)
	  .WaitForCompletion ();
	yield return new WaitForSeconds (5f);

      }

      // Snaps the icon back to y 0 once the loop ends.
      iconTrs.DOLocalMoveY (0, 0f);
      yield break;
    }

    void OnPressedCrossBanner(string appLink)
    {
      Application.OpenURL(appLink);
    }
  }
}
