using UnityEngine;

/// <summary>
/// Simple serializable object with properties for a sound sample.
/// </summary>
[System.Serializable]
public class InstrumentSoundSample
{
	/// <summary>
	/// The audio clips associated. Only first one is used
	/// </summary>
	public AudioClip[] audioClips;

	/// <summary>
	/// The instrument's own midi note the sound sample represents.
	/// </summary>
	public int midiNote;

	/// <summary>
	/// Overall volume multiplier for this sound.
	/// </summary>
	public float volume;

}
