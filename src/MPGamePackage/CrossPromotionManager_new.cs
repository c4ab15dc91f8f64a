/*
 * Downloads cross-promotion content and hands it to the banner and interstitial views. For each ad
 * type it fetches a platform-specific list of app folders, drops the running app's own name, picks
 * one folder at random and downloads its images and link file into a model. A model is kept only
 * if every field is filled. The interstitial is fetched before the banner, and a banner with no
 * downloaded model falls back to a bundled default. Results pass through shared fields that each
 * download resets and the caller reads right after, so downloads must not overlap.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MPGamePackage
{
  using FENLEVIA.Util;

  public class CrossPromotionManager_new : Singleton < CrossPromotionManager_new> {
    public CrossBanner crossBanner;
    public CrossIntersitial crossIntersitial;

    /// <summary>
    /// Result slots for DownloadImage and DownloadString; each call sets its slot to null first, so
    /// a failed download leaves null.
    /// </summary>
    Sprite curDownloadSprite;
    string curDownloadString;

    /// <summary>
    /// Last complete models; null until a download fills every field, and cleared again by Release.
    /// </summary>
    BannerModel downDoneBannerModel;
    IntersitialModel downDoneIntersitialModel;

    /// <summary>
    /// Raised when each step finishes, even if its download failed. WaitforShowIntersitial polls
    /// the interstitial flag.
    /// </summary>
    public  bool   interDownloadDone { get; private set; }
    public  bool   bannerDownloadDone { get; private set; }

    /// <summary>
    /// The text before the dot in each file name decides how the download loops handle it, and
    /// GetDefaultBanner reads the first three banner entries by position.
    /// </summary>
    string[] bannerResources = { "app_icon.png", "banner_bg.png", "app_link.txt" };
    string[] intersitialRes = { "btn_close.png", "btn_play.png", "content.png", "app_link.txt" };

    /// <summary>
    /// App folder names, each with a trailing slash, from the latest list download. Both ad types
    /// share this list, and it is cleared before each fetch.
    /// </summary>
    List<string> curCountryAdAppList = new List<string>();
    bool isInterCanceled;

    /// <summary>
    /// Bucket prefix and category folders, one per language group, used to build the download path.
    /// </summary>
    public  string bucketBaseName = "crosspromo-example";
    public  string categoryKR = "general";
    public  string categoryJP = "general";
    public  string categoryUS = "general";

    #region Properties

    string GetCurRegionBaseURL(MpAdType adType)
    {
      // The host joins s3 with the region suffix, and the path is the bucket and category, then
      // the ad type name with a trailing slash. Each suffix carries its own leading separator.
      return "https://s3" + GetRegionEndPoint () + ".amazonaws.com/" + S3BucketNameAndCategory + adType.ToString () + "/";
    }

    string GetRegionEndPoint()
    {
      // Korean, Japanese and English map to three regions; any other language uses the English
      // region.
      switch (Application.systemLanguage) {
      case SystemLanguage.Korean:
	return ".ap-northeast-2";
      case SystemLanguage.Japanese:
	return "-ap-northeast-1";
      case SystemLanguage.English:
	return "-us-west-1";
      default:
	return "-us-west-1";
      }
    }

    string S3BucketNameAndCategory {
      get {
	// Any language other than Korean or Japanese uses the us bucket and categoryUS, matching the
	// region chosen above.
	switch (Application.systemLanguage) {
	case SystemLanguage.Korean:
	  return bucketBaseName + "-kr-v3/" + categoryKR + "/";
	case SystemLanguage.Japanese:
	  return bucketBaseName + "-jp-v3/" + categoryJP + "/";
	case SystemLanguage.English:
	  return bucketBaseName + "-us-v2/" + categoryUS + "/";
	default:
	  return bucketBaseName + "-us-v2/" + categoryUS + "/";
	}
      }
    }

    #endregion

    #region Initialize

    void Awake()
    {
      // Keeps only the instance the singleton reports; a duplicate is destroyed, and the survivor
      // persists across scene loads.
      if (Singleton < CrossPromotionManager_new >.Instance != this) {
	Destroy (gameObject);
      } else {
	DontDestroyOnLoad (gameObject);
      }
    }

    public IEnumerator InitCrossPromotionMgr(bool attachNow, bool isShowInterNow = false, CrossBanner banner = null, CrossIntersitial inter = null)
    {
      // Does nothing once both downloads have finished; otherwise both flags are reset and the
      // whole sequence runs again.
      if (interDownloadDone == true && bannerDownloadDone == true) {
	yield break;
      }

      interDownloadDone = false;
      bannerDownloadDone = false;

      // The interstitial flag is raised before binding, so WaitforShowIntersitial can move on even
      // when nothing was downloaded.
      yield return DownloadIntersitial ();
      interDownloadDone = true;
      Debug.Log ("DOWN DONNE:");

      // With attachNow, a view passed as an argument wins over the stored field. Without attachNow
      // nothing is bound here, and the SetNew methods can bind later.
      if (attachNow) {
	if (inter != null) {
	  SetNewIntersitial (inter, isShowInterNow);
	} else if (crossIntersitial != null) {
	  SetNewIntersitial (crossIntersitial, isShowInterNow);
	}
      }

      yield return DownloadBanner ();
      if (attachNow) {
	if (banner != null) {
	  SetNewBanner (banner);
	} else if (crossBanner != null) {
	  SetNewBanner (crossBanner);
	}
      }
      // Unlike the interstitial flag, this one is raised only after the banner has been bound.
      bannerDownloadDone = true;
      yield break;
    }

    public void Release()
    {
      crossIntersitial = null;
      crossBanner = null;

      downDoneIntersitialModel = null;
      downDoneBannerModel = null;

      // Runs after the model fields are cleared, so the sprites they held can be unloaded if
      // nothing else uses them.
      Resources.UnloadUnusedAssets ();
    }

    #endregion

    #region Banner

    /// <summary>
    /// Stores the view and binds the downloaded model if there is one; otherwise the view stays
    /// unbound and cannot show.
    /// </summary>
    public void SetNewIntersitial(CrossIntersitial newCrossInter, bool isShowNow = false)
    {
      crossIntersitial = newCrossInter;
      if (downDoneIntersitialModel != null) {
	Debug.Log ("HAHAHAHAH");
	crossIntersitial.BindResources (downDoneIntersitialModel, isShowNow);
      }
    }

    public void SetNewBanner(CrossBanner newCrossBanner)
    {
      crossBanner = newCrossBanner;
      if (downDoneBannerModel != null) {
        crossBanner.BindResources (downDoneBannerModel);
      } else {
	// Without a downloaded model, the banner gets the bundled default for the device language.
	crossBanner.BindResources (GetDefaultBanner(GetCountryByCurr()));
      }
    }

    #endregion

    #region Intersitial

    /// <summary>
    /// Polls each frame until the interstitial step finishes, then shows it unless CancelIntersitial
    /// was called meanwhile. ShowIntersitial still refuses if nothing was bound.
    /// </summary>
    public IEnumerator WaitforShowIntersitial ()
    {
      // Cleared at the start of each wait, so only a cancel made during this wait stops the show.
      isInterCanceled = false;
      while (interDownloadDone == false) {
        yield return null;
      }
      if (crossIntersitial != null && !isInterCanceled) {
        crossIntersitial.ShowIntersitial();
      }
    }

    public void CancelIntersitial ()
    {
      // Closing the view also destroys it and makes the manager drop its references.
      isInterCanceled = true;
      if (crossIntersitial != null) {
        crossIntersitial.OnPressedCloseButton();
      }
    }

    #endregion

    #region Download

    IEnumerator DownloadIntersitial()
    {
      yield return GetDownloadLink( GetAppNameTxtPath(MpAdType.interstitial) );
      if (curCountryAdAppList.Count == 0) { // 등록한 App이 하나도 없으면 download x
	yield break;
      }
      yield return DownloadIntersitialRes();
    }

    IEnumerator DownloadBanner()
    {
      yield return GetDownloadLink( GetAppNameTxtPath(MpAdType.banner) );
      if (curCountryAdAppList.Count == 0) { // 등록한 App이 하나도 없으면 download x
	yield break;
      }
      yield return DownloadBannerRes();
      yield return null;
    }

    IEnumerator GetDownloadLink(string downloadLink)
    {
      // Cleared first, so a failed fetch leaves the list empty and the caller skips the resource
      // download.
      curCountryAdAppList.Clear ();

      yield return DownloadString(downloadLink);

      if (curDownloadString != null) {
	// Splits on CR and LF and drops empty entries, so either line ending works. For example,
	// 'AppA\r\nAppB\r\n' gives AppA/ and AppB/, leaving out any line equal to this app's
	// productName.
	string[] adAppArr = curDownloadString.Split (new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < adAppArr.Length; i++) {
          if (adAppArr[i] != Application.productName) {
            curCountryAdAppList.Add (adAppArr[i] + "/");
          }
        }
      }
    }

    IEnumerator DownloadIntersitialRes()
    {
      // Integer Random.Range excludes the upper bound, so the index runs from 0 to Count minus 1;
      // callers skip this method when the list is empty.
      int randIdx = UnityEngine.Random.Range(0, curCountryAdAppList.Count);
      string randAppPath = curCountryAdAppList[randIdx];
      string curAppUrl = GetCurRegionBaseURL(MpAdType.interstitial) + randAppPath;
      IntersitialModel newInterModel = new IntersitialModel();

      for (int resIdx = 0; resIdx < intersitialRes.Length; resIdx++) {
	string downloadLink = curAppUrl + intersitialRes[resIdx];
	// A name without a dot throws, and the part before the dot selects the case below.
	string[] interSplit = intersitialRes[resIdx].Split ('.');
	if (interSplit.Length < 2) {
	  throw new UnityException ("Add '.' and png or txt...");
	}

	switch (interSplit[0]) {
	case "btn_close":
	  // The close sprite is loaded from Resources, not downloaded.
	  newInterModel.btn_close = GetBtnCloseSprite ();
	  break;
	case "btn_play":
	  yield return DownloadImage (downloadLink);
	  newInterModel.btn_play = curDownloadSprite;
	  break;
	case "content":
	  yield return DownloadImage (downloadLink);
	  newInterModel.content = curDownloadSprite;
	  break;
	case "app_link":
	  yield return DownloadString (downloadLink);
	  // The link file holds the Android link on its first non-empty line and the iOS link on its
	  // second. Fewer than two lines leave both links null, which fails the completeness check.
	  string[] strArr = curDownloadString != null ? curDownloadString.Split (new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
	  if (strArr.Length >= 2) {
	    newInterModel.andLink = strArr [ 0 ];
	    newInterModel.iosLink = strArr [ 1 ];
	  }
	  break;
	}
      }

      // Only a complete model replaces the stored one; a partial download keeps the previous
      // model, which starts as null.
      if (newInterModel.IsAllDownloadDone()) {
        downDoneIntersitialModel = newInterModel;
      }
    }

    IEnumerator DownloadBannerRes()
    {
      int randIdx = UnityEngine.Random.Range(0, curCountryAdAppList.Count);
      string randAppPath = curCountryAdAppList[randIdx];
      string curAppUrl = GetCurRegionBaseURL(MpAdType.banner) + randAppPath;
      BannerModel newBannerModel = new BannerModel();

      for (int resIdx = 0; resIdx < bannerResources.Length; resIdx++) {
        string downloadLink = curAppUrl + bannerResources[resIdx];
	string[] bannerSplit = bannerResources[resIdx].Split ('.');
	if (bannerSplit.Length < 2) {
	  throw new UnityException ("Add '.' and png or txt...");
	}

        switch (bannerSplit[0]) {
        case "app_icon":
          yield return DownloadImage(downloadLink);
          newBannerModel.appIcon = curDownloadSprite;
          break;
        case "banner_bg":
          yield return DownloadImage(downloadLink);
          newBannerModel.bannerBG = curDownloadSprite;
          break;
        case "app_link":
          yield return DownloadString(downloadLink);
          string[] strArr = curDownloadString != null ? curDownloadString.Split (new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
          if (strArr.Length >= 2) {
            newBannerModel.andLink = strArr [ 0 ];
            newBannerModel.iosLink = strArr [ 1 ];
          }
          break;
        }
      }

      if (newBannerModel.IsAllDownloadDone()) {
        downDoneBannerModel = newBannerModel;
      }
    }

    IEnumerator DownloadString(string downloadLink)
    {
      curDownloadString = null;

      // A seconds timestamp is appended as a query string, so the URL changes every second.
      WWW www = new WWW(downloadLink + GetTimeStamp ());
      yield return www;
      // A response of zero bytes counts as a failure and leaves the result null.
      if (www.size == 0) {
	Debug.Log ("Download Failed...");
        yield break;
      }

      curDownloadString = www.text;
    }

    IEnumerator DownloadImage(string downloadLink)
    {
      curDownloadSprite = null;

      WWW www = new WWW(downloadLink + GetTimeStamp ());
      yield return www;
      if (www.size == 0) {
	Debug.Log ("Download Failed..., link: " + downloadLink);
        yield break;
      }

      // sprite 품질 올리기.
      Texture2D spriteTexture = new Texture2D( www.texture.width, www.texture.height, TextureFormat.DXT5, false, true );
      spriteTexture.anisoLevel = 0;
      spriteTexture.filterMode = FilterMode.Bilinear;
      // Fills the DXT5 texture made above, which has no mipmaps and linear color, from the
      // downloaded image bytes.
      www.LoadImageIntoTexture( spriteTexture );
      Rect rect = new Rect( 0, 0, spriteTexture.width, spriteTexture.height );
      // The sprite covers the whole texture, with a centered pivot and 100 pixels per unit.
      curDownloadSprite = Sprite.Create( spriteTexture, rect, new Vector2(0.5f, 0.5f), 100.0f  );
    }

    #endregion

    Sprite GetBtnCloseSprite()
    {
      // 기본 포장의 close btn 은 Resources 아래에 박아두었고 Resources polish 를 통해 다운로드 간소화. <서버없앰>
      return Resources.Load<Sprite>("MPGamePackage/Modules/CrossPromotion/btn_close");
    }

    /// <summary>
    /// Builds the fallback banner from Resources under DefaultBanner plus the language folder,
    /// using the first three resource names without their extensions. For example, Japanese gives
    /// paths ending in Japanese/app_icon, Japanese/banner_bg and Japanese/app_link.
    /// </summary>
    BannerModel GetDefaultBanner(string country)
    {
      BannerModel bm = new BannerModel ();
      string curCountryPath = "MPGamePackage/Modules/CrossPromotion/DefaultBanner/" + country;
      if (bannerResources.Length>2) {
        string bannerIconPath = curCountryPath + bannerResources [ 0 ].Split ('.') [ 0 ];
        string bannerBgPath = curCountryPath + bannerResources [ 1 ].Split ('.') [ 0 ];
        string bannerLinkPath = curCountryPath + bannerResources [ 2 ].Split ('.') [ 0 ];
        bm.appIcon = Resources.Load<Sprite> (bannerIconPath);
        bm.bannerBG = Resources.Load<Sprite> (bannerBgPath);
        // Uses the same two-line link layout as the downloaded link file.
        string[] darr = Resources.Load<TextAsset> (bannerLinkPath).text.Split (new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        if (darr.Length >= 2) {
          bm.andLink = darr [ 0 ];
          bm.iosLink = darr [ 1 ];
        }
      }
      return bm;
    }

    string GetCountryByCurr()
    {
      switch (Application.systemLanguage) {
      case SystemLanguage.Korean:
	return "Korean/";
      case SystemLanguage.Japanese:
	return "Japanese/";
      default:
	return "English/";
      }
    }

    /// <summary>
    /// The list file depends on the platform; anything other than iPhone uses the Android list.
    /// </summary>
    string GetAppNameTxtPath(MpAdType adType)
    {
      switch (Application.platform) {
      case RuntimePlatform.Android:
	return GetCurRegionBaseURL(adType) + "app_name_and.txt";
      case RuntimePlatform.IPhonePlayer:
	return GetCurRegionBaseURL(adType) + "app_name_ios.txt";
      default:
	return GetCurRegionBaseURL(adType) + "app_name_and.txt";
      }
    }

    string GetTimeStamp()
    {
      // Whole seconds since the Unix epoch in UTC, appended as the t query parameter.
      int timestamp = (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
      return "?t="+ timestamp;
    }
  }
}
