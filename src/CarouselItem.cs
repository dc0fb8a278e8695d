/*
 * Plays named clips on the attached Animation component. Animate plays the left clip and, when the
 * object is active, queues the static clip to start 0.1 seconds after the left clip ends. Stop
 * plays the stop clip, and each step skips when its clip is absent.
 */
using System.Collections;
using UnityEngine;

public class CarouselItem : MonoBehaviour
{
	public string leftName;

	public string rightName;

	public string staticName;

	public string stopName;

	public void Animate()
	{
		if (!base.GetComponent<Animation>()[this.leftName])
		{
			return;
		}
		// The left clip's length sets the delay for the static clip.
		float time = base.GetComponent<Animation>()[this.leftName].length;
		// Unity cannot start a coroutine on an inactive object, so the static follow-up is skipped
		// then.
		if (base.gameObject.activeSelf)
		{
			base.StartCoroutine(this.StaticAnimate(time));
		}
		base.GetComponent<Animation>().Play(this.leftName, PlayMode.StopAll);
	}

	private IEnumerator StaticAnimate(float delay)
	{
		if (base.GetComponent<Animation>()[this.staticName])
		{
			yield return new WaitForSeconds(delay + 0.1f);
			base.GetComponent<Animation>().Play(this.staticName, PlayMode.StopAll);
		}
		yield break;
	}

	public void Stop()
	{
		if (base.GetComponent<Animation>()[this.stopName])
		{
			base.GetComponent<Animation>().Play(this.stopName, PlayMode.StopAll);
		}
	}
}
