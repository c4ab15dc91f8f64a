/*
 * Plain data holders for one promoted app's banner or interstitial assets. Each has a check that
 * passes only when every sprite and both store links are set.
 */
using UnityEngine;

namespace MPGamePackage
{
  public class BannerModel
  {
    public Sprite appIcon;
    public Sprite bannerBG;
    public string andLink;
    public string iosLink;

    public BannerModel()
    {
    }

    /// <summary>
    /// The manager and the views' BindResources use this check to reject partial downloads.
    /// </summary>
    public bool IsAllDownloadDone()
    {
      if (appIcon == null ||
	bannerBG == null ||
	andLink == null ||
	iosLink == null)
      {
	return false;
      }

      return true;
    }
  }

  public class IntersitialModel
  {
    public Sprite btn_close;
    public Sprite content;
    public Sprite btn_play;
    public string andLink;
    public string iosLink;

    public IntersitialModel()
    {
    }

    public bool IsAllDownloadDone ()
    {
      if (btn_play == null ||
	btn_close == null ||
	content == null ||
	andLink == null ||
	iosLink == null) {
	return false;
      }

      return true;
    }
  }
}
