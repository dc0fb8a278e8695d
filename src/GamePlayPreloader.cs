using System.Collections;
using UnityEngine;

/// <summary>
/// Instantiates a Resources prefab after a delay, so screens appear before heavy objects load.
/// </summary>
public static class GamePlayPreloader
{
	public static IEnumerator A(string prefabName, float delaySec)
	{
		return LoadPrefabDelayed(prefabName, delaySec);
	}

	public static IEnumerator LoadPrefabDelayed(string prefabName, float delaySec)
	{
		yield return new WaitForSeconds(delaySec);
		Object prefab = Resources.Load(prefabName);
		if (prefab == null)
		{
			Debug.LogError("GamePlayPreloader: no prefab " + prefabName);
			yield break;
		}
		Object.Instantiate(prefab);
	}
}
