/*
 * Maps two rows of computer keys to note numbers and raises static NoteOn and NoteOff events from
 * Update. The Period and Comma keys shift the octave. Because the events are static, subscribers
 * need no reference to the controller. Midi2Hz turns note numbers into frequencies.
 */
using UnityEngine;

public class KeyboardController : MonoBehaviour {

	public delegate void Action<T>(T parameter);
	
	int octaveOffset = 24;
	KeyCode[] keys = new KeyCode[] {
		KeyCode.Z,
		KeyCode.S,
		KeyCode.X,
		KeyCode.D,
		KeyCode.C,
		KeyCode.V,
		KeyCode.G,
		KeyCode.B,
		KeyCode.H,
		KeyCode.N,
		KeyCode.J,
		KeyCode.M,
		KeyCode.Q,
		KeyCode.Alpha2,
		KeyCode.W,
		KeyCode.Alpha3,
		KeyCode.E,
		KeyCode.R,
		KeyCode.Alpha5,
		KeyCode.T,
		KeyCode.Alpha6,
		KeyCode.Y,
		KeyCode.Alpha7,
		KeyCode.U,
		KeyCode.I
	};
	public static string[] NoteNames = new string[] {"C","C#/Db", "D","D#/Eb", "E", "F","F#/Gb", "G","G#/Ab", "A","A#/Bb", "B"};
	int[] heldNotes;

	public static event Action<int> NoteOn;
	public static event Action<int> NoteOff;
	public static float Midi2Hz(float note) {
		// Equal temperament with note 69 at 440 Hz, e.g. note 60 gives 440*2^(-9/12), about 261.6
		// Hz.
		return (Mathf.Pow(2.0f,((note - 69.0f) / 12.0f))) * 440.0f;
	}

	void Awake() {
		heldNotes = new int[keys.Length];
	}

	void Update() {
		for (int i = 0; i < keys.Length; i++) {
			if (Input.GetKeyDown(keys[i])) {
				// Each held key keeps the note number it started with, so an octave change while
				// it is held does not change the note of its NoteOff.
				heldNotes[i] = i + octaveOffset;
				if (NoteOn != null) {
					NoteOn(heldNotes[i]);
				}
			}
			if (Input.GetKeyUp(keys[i]) && NoteOff != null) {
				NoteOff(heldNotes[i]);
			}
		}

		// The new offset applies to the next key pressed.
		if (Input.GetKeyUp(KeyCode.Period)) {
			octaveOffset += 12;
		}
		if (Input.GetKeyUp(KeyCode.Comma)) {
			octaveOffset -= 12;
		}
	}
}
