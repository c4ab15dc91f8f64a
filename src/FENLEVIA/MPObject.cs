/*
 * Base MonoBehaviour that tracks init and release through isInit and adds coroutine helpers for
 * derived UI classes. PreInit does nothing here, and Init and Release only set isInit, so
 * overrides call the base to keep that flag correct.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FENLEVIA
{
  namespace Base
  {
    public class MPObject : MonoBehaviour
    {
      protected bool isSkip = false;
      protected bool isInit = false;

      public virtual void PreInit ()
      {
      }

      public virtual void Init ()
      {
	isInit = true;
      }

      public virtual void Release ()
      {
	isInit = false;
      }

      /// <summary>
      /// Stops the given coroutine, then starts the new routine and returns its handle. Callers
      /// keep the returned handle in their own field, because clearing stopCo only changes the
      /// local parameter.
      /// </summary>
      protected Coroutine RestartCo (Coroutine stopCo, IEnumerator startCo)
      {
	if (stopCo != null) {
	  StopCoroutine (stopCo);
	  stopCo = null;
	}

	if (startCo != null) {
	  return StartCoroutine (startCo);
	} else {
	  return null;
	}
      }

      protected IEnumerator WaitEnd (Coroutine co)
      {
	if (co == null) {
	  yield return null;
	}
	yield return co;
      }

      protected IEnumerator WaitFor(float waitTime)
      {
	float currTime = 0f;
	// Reset here, so a skip requested before the wait began has no effect.
	isSkip = false;

	// Adds frame time until it exceeds waitTime or isSkip is set; for example, a waitTime of 1 at
	// 60 fps ends after about 60 frames.
	while (currTime <= waitTime && isSkip == false) {
	  currTime += Time.deltaTime;
	  yield return null;
	}
      }


    }
  }
}
