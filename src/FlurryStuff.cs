using UnityEngine;

/// <summary>
/// Analytics events: each event is written to the log, where no analytics service is linked.
/// </summary>
public class FlurryStuff : SingletonBehaviour<FlurryStuff>
{
	void Awake()
	{
		RegisterSingleton();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			UnregisterSingleton();
		}
	}

	public void Init()
	{
		Debug.Log("Flurry: session started");
	}

	public void SendToFlurry(string eventName)
	{
		Debug.Log("Flurry: " + eventName);
	}

	public void SendToFlurry(string eventName, string parameter, string value)
	{
		Debug.Log("Flurry: " + eventName + " " + parameter + "=" + value);
	}
}
