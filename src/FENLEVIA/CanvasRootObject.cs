/*
 * Base for UI roots that are shown and hidden through their required CanvasGroup, either at once
 * or with a DOTween fade.
 */
using UnityEngine;
using DG.Tweening;

namespace FENLEVIA
{
  namespace Base
  {
    [RequireComponent(typeof(CanvasGroup))]
      public class CanvasRootObject : MPObject
      {
	protected CanvasGroup group = null;

	protected virtual void Awake ()
	{
	  group = GetComponent<CanvasGroup>();
	}

	public void SetActiveCanvasGroup(bool enable, float fadeTime = 0f)
	{
	  // Kills any running fade so an earlier tween cannot override this call.
	  group.DOKill();

	  // Input settings change at once even when fading, so a group that is fading out stops taking
	  // clicks right away.
	  group.interactable	  = enable;

	  if (fadeTime == 0f) {
	    group.alpha	          = enable ? 1f : 0f;
	  } else {
	    group.DOFade(enable ? 1f : 0f, fadeTime);
	  }

	  group.blocksRaycasts	  = enable;
	}
      }
  }
}
