using UnityEngine;

/// <summary>
/// App events for ad attribution: each event is written to the log, where no SDK is linked.
/// </summary>
public class FacebookStuff : SingletonBehaviour<FacebookStuff>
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
		Debug.Log("App events: activated");
	}

	public void PublishPurchase(float amount, string currencyCode, string parameter, string productId)
	{
		Debug.Log("App events: purchase " + amount + " " + currencyCode + " " + parameter + "=" + productId);
	}

	public void SendEvent(string eventName, string parameter1, string value1)
	{
		Debug.Log("App events: " + eventName + " " + parameter1 + "=" + value1);
	}

	public void SendEvent(string eventName, string parameter1, string value1, string parameter2, string value2)
	{
		Debug.Log("App events: " + eventName + " " + parameter1 + "=" + value1 + " " + parameter2 + "=" + value2);
	}
}
