/*
 * Grants the reward for a finished rewarded video, chosen by placement. The coin placements add
 * the configured ad reward to the cached user coin total, save the user info and animate the
 * current scene's coin display. The continue placement only raises a callback. The common settings
 * object is fetched once in the constructor and read on every reward.
 */
using System;

namespace FENLEVIA
{
  public class AdListener
  {
    public Action OnRewardCoin;
    public Action<bool> OnChangedRewardAvailablity;
    public Action OnContinueReward;
    public Action OnNotCompletedContinueReward;

    private Sdb.CommonSetting commonSetting = null;

    public AdListener ()
    {
      commonSetting = SdbInstance< Sdb.CommonSetting >.Get ();
    }

    public void OnShowDoneRewardVideo (RewardPlacement rewardPlacement)
    {
      switch (rewardPlacement) {
      case RewardPlacement.CoinReward:
	int currCoinVal = GameDataManager2.userInfo_Cache.coin.val;
	// Example: with 100 coins and an adReward of 30, the total becomes 130; the cache is updated
	// before SaveCache so the saved data holds the new value.
	int newCoinVal = currCoinVal + commonSetting.adReward;
	GameDataManager2.userInfo_Cache.coin.val = newCoinVal;
	Util.Singleton < GameDataManager2 >.Instance.SaveCache (DataType.UserInfo);
	// The coin display counts up from its shown value to the new total over 0.5 seconds.
	Util.Singleton < GameSceneManager >.Instance.GetCurrSceneCoinArea ().ChangeGoodsValue(newCoinVal, UI.GoodsChangeType.CountUp, 0.5f);

	// Subscribers are optional, so the callback runs only when one is attached.
	if (OnRewardCoin != null) {
	  OnRewardCoin ();
	}

	break;
      case RewardPlacement.ContinueReward:
	if (OnContinueReward != null) {
	  OnContinueReward ();
	}
	break;
     case RewardPlacement.CoinRewardx2:
	int currCoinValx2 = GameDataManager2.userInfo_Cache.coin.val;
	// Multiplies the reward first: an adReward of 30 and an eventAdRewardMultiple of 2 turn 100
	// coins into 160. Unlike the single coin case, no OnRewardCoin callback follows.
	int newCoinValx2 = currCoinValx2 + (commonSetting.adReward * commonSetting.eventAdRewardMultiple);
	GameDataManager2.userInfo_Cache.coin.val = newCoinValx2;
	Util.Singleton < GameDataManager2 >.Instance.SaveCache (DataType.UserInfo);
	Util.Singleton < GameSceneManager >.Instance.GetCurrSceneCoinArea ().ChangeGoodsValue(newCoinValx2, UI.GoodsChangeType.CountUp, 0.5f);
	break;
      default:
	break;
      }
    }
  }
}
