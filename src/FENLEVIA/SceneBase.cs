/*
 * Abstract scene root whose show and dismiss steps toggle its canvas group. PreInit hides it,
 * ShowWill fills the optional coin area from the cached user coins and reveals it, and DismissDone
 * hides it again. Each subclass must handle the back key.
 */
namespace FENLEVIA
{
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using FENLEVIA.Util;

  namespace Base
  {
    public abstract class SceneBase : CanvasRootObject
    {
      public UI.CoinArea coinArea;

      public override void PreInit ()
      {
	SetActiveCanvasGroup (false);
      }

      public virtual IEnumerator ShowWill()
      {
	if (coinArea != null) {
	  // The coin area is optional; when it is assigned, it is filled before the scene becomes
	  // visible.
	  coinArea.InitGoodsArea (GameDataManager2.userInfo_Cache.coin.val);
	}

	SetActiveCanvasGroup (true);

	yield return null;
      }

      public virtual void ShowDone()
      {
      }

      public virtual IEnumerator DimissWill()
      {
	yield return null;
      }

      public virtual void DismissDone()
      {
	SetActiveCanvasGroup (false);
      }   

      public abstract void OnPressedBackKey ();
    }
  }
}
