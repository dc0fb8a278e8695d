/*
 * Singleton component that requests server latency from LatencyEstimator on Start and posts keyed
 * data as JSON to a fixed endpoint. Send builds the body and starts a coroutine that waits for the
 * reply and logs any error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LatencyUpdater : SingletonBehaviour<LatencyUpdater> {
	const string URL = "https://api.lessonsapp.example/settings/latency/guitartuna";
	
	/// <summary>
	/// Shared by all in-flight requests, so a failure is logged under the key sent most recently,
	/// which is not always the one that failed.
	/// </summary>
	string keyCurrent;
	
	private void Awake () {
		RegisterSingleton();
	}
	
	private void Start() {
		LatencyEstimator.RequestServerLatency ();
	}
	
	private void OnDestroy () {
		UnregisterSingleton ();
	}
	
	public void Send (string key, Dictionary<string, object> data) {
		
		keyCurrent = key;
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-type","application/json");
		// The "dsp" field holds the dictionary's JSON as a string.
		String json = "{\"key\": \"YOUR_LATENCY_API_KEY\", \"dsp\": " + MiniJSON.Json.Serialize(MiniJSON.Json.Serialize(data)) + " }";
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
		
		StartCoroutine (Send(URL, bytes, headers));
	}
	
	IEnumerator Send (string url, byte[] dataBytes, Dictionary<string, string> headers) {
		
		WWW request = new WWW (url, dataBytes, headers);
		yield return request;
		
		if (request.error != null)
			Debug.LogWarning("Error "+keyCurrent+": " + request.error);
		
		request.Dispose ();
	}
}
