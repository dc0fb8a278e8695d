/*
 * Pops the object in from zero scale. It grows to 1.2 over about a third of a second, then settles
 * to 1 over about a ninth, and restarts each time it is enabled.
 */
using UnityEngine;
using System.Collections;

public class ComboResizer : MonoBehaviour {

	bool scale = false;
	bool finished = false;
	float resize;
	
	const float Speed = 3;
	private float startTime;
	
	void Start () {
		startTime = Time.time;
		transform.localScale = new Vector3(0, 0, 1f);
	}
	
	void Update () {
		if(finished) return;

		var thisLerpTime = (Time.time - startTime) * Speed;
		if(!scale) {
			resize = Mathf.Lerp(0f, 1.2f, thisLerpTime);
		} else {
			resize = Mathf.Lerp(1.2f, 1f, thisLerpTime * 3f);
		}
		transform.localScale = new Vector3(resize, resize, 1f);
		
		// Mathf.Lerp clamps t at 1, so the first phase lands on 1.2 exactly. At 0.1 s in, t is 0.3
		// and the scale is 0.36.
		if(Vector3.Distance(transform.localScale, new Vector3(1.2f, 1.2f, 1f)) < 0.01f && !scale) {
			scale = true;
			startTime = Time.time;
			transform.localScale = new Vector3(1.2f, 1.2f, 1f);
		} else if(Vector3.Distance(transform.localScale, new Vector3(1f, 1f, 1f)) < 0.01f && scale) {
			transform.localScale = new Vector3(1f, 1f, 1f);
			finished = true;
			if(name == "PlusSecond") {
				gameObject.SetActive(false);
			}
		}
	}

	void OnEnable() {
		transform.localScale = new Vector3(0f, 0f, 1f);
		scale = false;
		finished = false;

		startTime = Time.time;
	}

	IEnumerator Disable() {
		yield return new WaitForSeconds(0.25f);
		gameObject.SetActive(false);
	}
}
