/// <summary>
/// Runs coroutines for classes that are not on a scene object; registers itself in Awake.
/// </summary>
public class CoroutineRunner : SingletonBehaviour<CoroutineRunner>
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
}
