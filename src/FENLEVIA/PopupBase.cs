/*
 * Popup that stays active but hidden behind its canvas group, so showing and hiding only toggle
 * the group. ShowPopup brings the popup to the front, enables it, runs Init, and sets isShown only
 * after its 0.5 s punch finishes. HidePopup clears isShown, hides the popup at once and runs
 * Release. The back key and the close button both ask the PopupManager singleton to pop the top
 * popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FENLEVIA.Util;
using DG.Tweening;

namespace FENLEVIA
{
  namespace Base
  {
    public class PopupBase : CanvasRootObject
    {
      public bool isShown {
	get;
	protected set;
      }

      public override void PreInit ()
      {
	base.PreInit ();
	isShown = false;
	// The GameObject is kept active while hidden, and visibility is left to the canvas group.
	gameObject.SetActive (true);
	SetActiveCanvasGroup (false);
      }

      //팝업이 초기화된 후 보여주는 코루틴
      public virtual IEnumerator ShowPopup () {
	// Last sibling draws on top of the other children of the same parent.
	transform.SetAsLastSibling ();
	SetActiveCanvasGroup (true);
	Init ();

	transform.localScale = Vector3.one;
	yield return transform.DOPunchScale (new Vector3 (0.1f, 0.1f, 0.1f), 0.5f, 8, 0.5f)
	  .WaitForCompletion ();
	// Scale is set to 1 again after the punch, so the popup always rests at full size.
	transform.localScale = Vector3.one;

	isShown = true;
      }

      //팝업 숨기고 비활성화하는 코루틴
      public virtual IEnumerator HidePopup () {
	isShown = false;
	SetActiveCanvasGroup (false);

	Release ();
	yield break;
      }

      public virtual void OnPressedBackKey ()
      {
	Singleton<PopupManager>.Instance.PopHidePopup ();
      }

      public void OnPressedCloseButton()
      {
	Debug.Log ("AA");
	Singleton<PopupManager>.Instance.PopHidePopup ();
      }
    }
  }
}
