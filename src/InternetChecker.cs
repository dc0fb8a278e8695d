/*
 * Keeps the static isConnection flag for other code to read. It is false when the device reports
 * no network, and otherwise becomes true only after a delayed test request succeeds.
 */
using UnityEngine;
using System.Collections;

public class InternetChecker : MonoBehaviour {
	public static bool isConnection = false;
	
	void Start(){
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			isConnection = false;
		}else{
			StartCoroutine(TestConnectionAndroid());
		}
	}

	System.Collections.IEnumerator TestConnectionAndroid() {
		yield return new WaitForSeconds(3.0f);
		WWW internet = new WWW("http://www.google.com");
		yield return internet;
		// An empty error string means the request succeeded, so any error leaves the flag false.
		if (string.IsNullOrEmpty (internet.error)) {
			isConnection = true;
		} else {
			isConnection = false;
		}
	}
	

}
