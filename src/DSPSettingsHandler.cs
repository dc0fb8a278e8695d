using UnityEngine;

public class DSPSettingsHandler : MonoBehaviour
{
	//This script contains the declaration of what DSP Settings the game Requires upon running
	public static AudioType RequiredAudioType = AudioType.MPEG;
}
