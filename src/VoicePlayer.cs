using System.Collections;
using UnityEngine;

/// <summary>
/// On the VoiceStuff prefab: plays voice line `index` after `wait` seconds, with isVoice set while
/// it plays, then removes its object.
/// </summary>
public class VoicePlayer : MonoBehaviour
{
	public static bool isVoice;

	public static int index;

	public static float wait;

	public AudioClip[] voices;

	IEnumerator Start()
	{
		yield return new WaitForSeconds(wait);
		AudioSource source = GetComponent<AudioSource>();
		if (voices != null && index >= 0 && index < voices.Length && source != null)
		{
			isVoice = true;
			source.clip = voices[index];
			source.Play();
			while (isVoice && source.isPlaying)
			{
				yield return null;
			}
			source.Stop();
		}
		isVoice = false;
		Destroy(gameObject);
	}
}
