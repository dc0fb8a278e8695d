using UnityEngine;

/// <summary>
/// A string on the tuner's headstock: a tap raises OnPressed with the string's index and plays the
/// string's reference note. TuningsAndInstruments lights the strings the tuner is on and marks
/// those in tune.
/// </summary>
public class StringButton : MonoBehaviour
{
	public delegate void StringButton_Callback<T>(T parameter);

	public static event StringButton_Callback<int> OnPressed;

	/// <summary>
	/// The string's index in the tuning, 0 the lowest string.
	/// </summary>
	public int id;

	/// <summary>
	/// Shown while the tuner listens to this string.
	/// </summary>
	public GameObject activeImage;

	/// <summary>
	/// Shown once this string is in tune.
	/// </summary>
	public GameObject tunedImage;

	/// <summary>
	/// The reference sample and the MIDI note it was recorded at; it plays at the string's pitch.
	/// </summary>
	public AudioClip referenceClip;

	public int referenceClipMidi = 64;

	/// <summary>
	/// Only the strings of the current tuning show.
	/// </summary>
	void Start()
	{
		gameObject.SetActive(id < TuningsAndInstruments.howManyStrings);
	}

	public void Pressed()
	{
		if (OnPressed != null)
		{
			OnPressed(id);
		}
		TuningsAndInstruments tunings = TuningsAndInstruments.Instance;
		AudioSource source = GetComponent<AudioSource>();
		if (tunings == null || source == null || referenceClip == null || id >= TuningsAndInstruments.howManyStrings || GuitarTunaSettings.Instance.muteSound)
		{
			return;
		}
		source.clip = referenceClip;
		source.pitch = Mathf.Pow(2f, (tunings.midi[id] - referenceClipMidi) / 12f);
		source.Play();
	}

	public void SetActive(bool active)
	{
		if (activeImage != null)
		{
			activeImage.SetActive(active);
		}
	}

	public void SetTuned(bool tuned)
	{
		if (tunedImage != null)
		{
			tunedImage.SetActive(tuned);
		}
	}
}
