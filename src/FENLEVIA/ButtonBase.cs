/*
 * Adds press feedback to a required UI Button. Pointer down shrinks the graphic, and pointer up
 * punches it back to full size and plays the click sound. While the button is held, leaving it
 * clears the sound flag and coming back sets it again, so the sound plays only if the release
 * happens over the button. Down and up are ignored while the button is not interactable.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FENLEVIA.Util;

namespace FENLEVIA
{
  namespace Base
  {

    [RequireComponent(typeof(Button))]
      public class ButtonBase : MPObject, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
      {

	[SerializeField]
	  protected bool isButtonAnimation = true;
	[SerializeField]
	  protected Transform graphicTrs;
	/// <summary>
	/// True between an accepted down and the next accepted up, so enter and exit change the sound
	/// flag only while the button is held.
	/// </summary>
	private bool isPressed = false;
	private bool isPlayButtonClickSound = false;

	protected Button button;

	private void Awake ()
	{
	  button = GetComponent<Button>();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
	  // A non-interactable button gets no animation and no sound, and the press is not recorded.
	  if (button.interactable == false) {
	    return;
	  }

	  isPressed = true;
	  isPlayButtonClickSound = true;
	  if (isButtonAnimation == true) {
	    PlayButtonAni(true);
	  }
	}

	public void OnPointerUp(PointerEventData eventData)
	{
	  if (button.interactable == false) {
	    return;
	  }

	  isPressed = false;
	  if (isButtonAnimation == true) {
	    PlayButtonAni(false);
	  }
	  if (isPlayButtonClickSound)
	  {
	    Singleton<SoundManager>.Instance.PlayEffect(EffectSound.ButtonClick);
	  }
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
	  if (isPressed == false) {
	    return;
	  }

	  isPlayButtonClickSound = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	  if (isPressed == false) {
	    return;
	  }

	  isPlayButtonClickSound = false;
	}

	private void PlayButtonAni (bool isDown)
	{
	  // Finishes any running tween on the graphic first, so a quick down then up does not leave
	  // the shrink and the punch fighting over the scale.
	  graphicTrs.DOComplete ();

	  if (isDown == true) {
	    graphicTrs.DOScale (new Vector3 (0.8f, 0.8f, 0.8f), 0.2f);
	  } else {
	    // Scale goes back to 1 before the punch, because the punch swings around the current
	    // scale, which would otherwise be the completed 0.8 shrink.
	    graphicTrs.localScale = Vector3.one;
	    graphicTrs.DOPunchScale (new Vector3 (0.2f, 0.2f, 0.2f), 0.4f, 10, 5f);
	  }
	}
      }
  }
}
