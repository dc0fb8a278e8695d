using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The round of a chord mini-game, on the game screen: it shows the diagram of the game type, deals
/// the level's chords one after another, sets the answer buttons of the quiz types, counts the
/// answers and gives or takes time for them.
/// Game types: 1 name the shown chord, 2 name the heard chord (answer buttons), 3 tap the named
/// chord's fingering, 4 play the shown chord, 5 play the named chord, 6 play the chords in order
/// (microphone).
/// </summary>
public class Diagrams : MonoBehaviour
{
	public interface IDiagram
	{
		void Reset();
		void ChangeDiagram();
		void Present(AppConstants.Chords A, int B = 0);
		void Shake();
	}

	public interface IGuitarSignal
	{
		void Correct();
		void Wrong();
	}

	public delegate void Diagrams_Callback();
	public delegate void Diagrams_Callback<T>(T parameter);
	public delegate void Diagrams_Callback<T1, T2>(T1 first, T2 second);
	public delegate void Diagrams_Callback<T1, T2, T3>(T1 first, T2 second, T3 third);

	public static event Diagrams_Callback OnResetChord;
	public static event Diagrams_Callback OnShareChord;
	public static event Diagrams_Callback<AppConstants.Chords, int> OnPresentNewChord;
	public static event Diagrams_Callback<AppConstants.Chords> OnPlayChord;
	public static event Diagrams_Callback<int, int, int> OnPlayNote;
	public static event Diagrams_Callback<int> OnMinusTime;
	public static event Diagrams_Callback<int> OnPlusTime;
	public static event Diagrams_Callback OnButtonReset;
	public static event Diagrams_Callback OnButtonResetPressed;
	public static event Diagrams_Callback OnButtonNewRound;
	public static event Diagrams_Callback<int, string> OnButtonSetText;
	public static event Diagrams_Callback<int> OnButtonSetCorrect;
	public static event Diagrams_Callback OnButtonsColorBack;
	public static event Diagrams_Callback<int> OnButtonDisable;
	public static event Diagrams_Callback<int> OnButtonEnable;

	const int AnswerButtons = 4;

	/// <summary>
	/// Seconds a correct answer gives and a wrong one takes.
	/// </summary>
	const int TimeStep = 2;

	/// <summary>
	/// The diagrams of game types 1 to 6, in that order.
	/// </summary>
	public GameObject[] diagramObjects;

	public GuitarSignalProcessor guitarSignalProcessor;

	public int CorrectCount { get; private set; }

	public int WrongCount { get; private set; }

	public List<AppConstants.Chords> RoundChords { get; private set; }

	const int SequenceLength = 5;

	int currentChord = -1;
	bool running;

	/// <summary>
	/// The chords dealt to the sequence diagram (type 6).
	/// </summary>
	int sequenceDealt;

	void Awake()
	{
		guitarSignalProcessor = new GuitarSignalProcessor(this);
		RoundChords = new List<AppConstants.Chords>();
		Buttons.OnCorrectAnswer += CorrectAnswer;
		Buttons.OnWrongAnswer += WrongAnswer;
	}

	void OnDestroy()
	{
		Buttons.OnCorrectAnswer -= CorrectAnswer;
		Buttons.OnWrongAnswer -= WrongAnswer;
	}

	/// <summary>
	/// Starts a round with the chords: only the game type's diagram shows, and the first chord
	/// is dealt.
	/// </summary>
	public void StartRound(List<AppConstants.Chords> chords)
	{
		RoundChords = new List<AppConstants.Chords>(chords);
		CorrectCount = 0;
		WrongCount = 0;
		currentChord = -1;
		running = true;
		for (int i = 0; i < diagramObjects.Length; i++)
		{
			diagramObjects[i].SetActive(i == Games.gameType - 1);
		}
		Diagram3rd tapDiagram = ActiveDiagram<Diagram3rd>();
		if (tapDiagram != null)
		{
			tapDiagram.isActive = true;
		}
		Diagram6th sequence = ActiveDiagram<Diagram6th>();
		if (sequence != null)
		{
			// The sequence holds the five chords on show: a round deals five new ones in place of
			// the last round's.
			for (; sequenceDealt > 0; sequenceDealt--)
			{
				sequence.RemoveChord();
			}
			for (; sequenceDealt < SequenceLength; sequenceDealt++)
			{
				sequence.AddChord(RandomChord());
			}
			sequence.Reset();
		}
		if (OnButtonReset != null)
		{
			OnButtonReset();
		}
		// The first chord is dealt in the next frame, once the diagram switched on has started.
		StartCoroutine(NextChord(0f));
	}

	/// <summary>
	/// Ends the round: nothing more is heard or dealt, the diagrams go back to empty.
	/// </summary>
	public void StopRound()
	{
		running = false;
		guitarSignalProcessor.listen = false;
		guitarSignalProcessor.correctChordNumber = -1;
		StopAllCoroutines();
		Diagram3rd tapDiagram = ActiveDiagram<Diagram3rd>();
		if (tapDiagram != null)
		{
			tapDiagram.isActive = false;
		}
		if (OnResetChord != null)
		{
			OnResetChord();
		}
	}

	public void CorrectAnswer()
	{
		if (!running)
		{
			return;
		}
		CorrectCount++;
		if (OnPlusTime != null)
		{
			OnPlusTime(TimeStep);
		}
		if (Games.gameType != 2 && OnPlayChord != null && currentChord >= 0)
		{
			OnPlayChord(RoundChords[currentChord]);
		}
		// The sequence moves on: the chord played leaves it and a new one joins at its end.
		Diagram6th sequence = ActiveDiagram<Diagram6th>();
		if (sequence != null)
		{
			sequence.RemoveChord();
			sequence.AddChord(RandomChord());
		}
		StartCoroutine(NextChord(1f));
	}

	public void WrongAnswer()
	{
		if (!running)
		{
			return;
		}
		WrongCount++;
		if (OnMinusTime != null)
		{
			OnMinusTime(TimeStep);
		}
		if (OnShareChord != null)
		{
			OnShareChord();
		}
		// The diagrams of types 3 to 5 deal the next chord themselves after showing the mistake.
		if (Games.gameType <= 2 || Games.gameType == 6)
		{
			StartCoroutine(NextChord(1f));
		}
	}

	/// <summary>
	/// Deals a chord other than the current one; the quiz types get four answers, one right. The
	/// sequence diagram shows and listens for the first chord of its own.
	/// </summary>
	public void ChangeChord()
	{
		if (!running || RoundChords.Count == 0)
		{
			return;
		}
		Diagram6th sequence = ActiveDiagram<Diagram6th>();
		if (sequence != null)
		{
			sequence.Present();
			currentChord = guitarSignalProcessor.correctChordNumber;
			return;
		}
		int next = Random.Range(0, RoundChords.Count);
		if (RoundChords.Count > 1)
		{
			while (next == currentChord)
			{
				next = Random.Range(0, RoundChords.Count);
			}
		}
		currentChord = next;
		if (OnButtonResetPressed != null)
		{
			OnButtonResetPressed();
		}
		if (OnButtonsColorBack != null)
		{
			OnButtonsColorBack();
		}
		if (Games.gameType == 1 || Games.gameType == 2)
		{
			SetAnswers();
		}
		if (OnPresentNewChord != null)
		{
			OnPresentNewChord(RoundChords[currentChord], currentChord);
		}
	}

	/// <summary>
	/// A string of the shown diagram was tapped: its note is played.
	/// </summary>
	public void PlayNote(int stringIndex, int stringFret, int positionFret)
	{
		if (OnPlayNote != null)
		{
			OnPlayNote(stringIndex, stringFret, positionFret);
		}
	}

	/// <summary>
	/// The diagram of the running game that answers the microphone, if it has one.
	/// </summary>
	public IGuitarSignal ActiveGuitarSignal()
	{
		return ActiveDiagram<IGuitarSignal>();
	}

	T ActiveDiagram<T>() where T : class
	{
		int index = Games.gameType - 1;
		if (diagramObjects == null || index < 0 || index >= diagramObjects.Length || !diagramObjects[index].activeSelf)
		{
			return null;
		}
		return diagramObjects[index].GetComponent<T>();
	}

	AppConstants.Chords RandomChord()
	{
		return RoundChords[Random.Range(0, RoundChords.Count)];
	}

	IEnumerator NextChord(float delay)
	{
		yield return new WaitForSeconds(delay);
		ChangeChord();
	}

	/// <summary>
	/// Four different chord names of the round on the buttons, the current chord's at a random one.
	/// </summary>
	void SetAnswers()
	{
		List<string> names = new List<string>();
		foreach (AppConstants.Chords chord in RoundChords)
		{
			if (!names.Contains(chord.name))
			{
				names.Add(chord.name);
			}
		}
		string rightName = RoundChords[currentChord].name;
		names.Remove(rightName);
		List<string> answers = new List<string>();
		while (answers.Count < AnswerButtons - 1 && names.Count > 0)
		{
			int pick = Random.Range(0, names.Count);
			answers.Add(names[pick]);
			names.RemoveAt(pick);
		}
		int correct = Random.Range(0, answers.Count + 1);
		answers.Insert(correct, rightName);
		if (OnButtonNewRound != null)
		{
			OnButtonNewRound();
		}
		for (int i = 0; i < AnswerButtons; i++)
		{
			bool shown = i < answers.Count;
			if (shown && OnButtonEnable != null)
			{
				OnButtonEnable(i);
			}
			else if (!shown && OnButtonDisable != null)
			{
				OnButtonDisable(i);
			}
			if (OnButtonSetText != null)
			{
				OnButtonSetText(i, shown ? answers[i] : string.Empty);
			}
		}
		if (OnButtonSetCorrect != null)
		{
			OnButtonSetCorrect(correct);
		}
	}
}
