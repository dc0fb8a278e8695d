/*
 * Works like the guitar-listening diagram but delays the fingering. ChangeDiagram raises
 * OnPresentNewChord with a copy that keeps the root, quality, fret and barre but has an empty name
 * and all strings at 0. Update then sends the full chord about five seconds later unless Correct
 * or Wrong cancels the wait first. startNewChord is the shared timer: -1 means idle and any other
 * value is the time the chord was shown.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Diagram5th : MonoBehaviour, Diagrams.IDiagram, Diagrams.IGuitarSignal
{
	public delegate void Diagram5th_Callback<T> (T parameter);
	public static event Diagram5th_Callback<AppConstants.Chords> OnPresentNewChord;

	public Diagrams diagrams;
	public Image[] greenBars;
	public Text chordName;
	public ChordBoard chordBoard;
	
	public AppConstants.Chords presentChord{ get; set;}
	private int presentChordNumber;
	
	private float verticalsInitialHeight = -1;
	
	/// <summary>
	/// Time.time when the chord was revealed, or -1 when no delayed reveal is pending.
	/// </summary>
	private float startNewChord = -1;
	

	void Awake()
	{
		Diagrams.OnResetChord += Reset;
		Diagrams.OnShareChord += Shake;
		Diagrams.OnPresentNewChord += Present;
	}
	
	void OnDestroy()
	{
		Diagrams.OnResetChord -= Reset;
		Diagrams.OnShareChord -= Shake;
		Diagrams.OnPresentNewChord -= Present;
	}

	void Update()
	{
		// For example, a chord shown at 12.0 s has its dots sent on the first frame at or after
		// 17.0 s.
		if(startNewChord != -1 && startNewChord  + 5 <= Time.time)
		{
			startNewChord = - 1;
			ShowDots();
		}
	}

	public void Correct()
	{
		diagrams.guitarSignalProcessor.listen = false;

		// Cancels any pending dot reveal.
		startNewChord = -1;

		for(int i = 0; i < 6; i ++)
		{
			if(presentChord.strings[i] != -1)
				HighLightString(i, Color.green);
			else
				HighLightString(i, new Color32(255,0,0,75));
		}
		
		diagrams.CorrectAnswer();
	}
	
	public void Wrong()
	{
		diagrams.guitarSignalProcessor.listen = false;

		startNewChord = -1;

		StartCoroutine(WrongCoroutine());
	}
	
	private IEnumerator WrongCoroutine()
	{
		diagrams.WrongAnswer();
		
		yield return new WaitForSeconds(0.3f);
		
		diagrams.ChangeChord();
	}
	
	public void Reset()
	{
		chordName.text = string.Empty;

		diagrams.guitarSignalProcessor.correctChordNumber = -1;

		Present(new AppConstants.Chords(0, ChordTools.ChordType.None, string.Empty, 0,0,0,0,0,0, 0, 0)); // ZERO
	}
	
	public void Present(AppConstants.Chords A, int B = 0)
	{
		presentChordNumber = B;
		
		presentChord = A;
		
		chordName.text = string.Empty;
		
		GetComponent<Animation>().Play ("FlipDiagram");
	}
	
	public void Shake()
	{
		GetComponent<Animation>().Play ("ShakeDiagram");
	}
	
	public void HighLightString(int num, Color color)
	{
		greenBars[num].color = color;
		
		if(verticalsInitialHeight < 0)
		{
			verticalsInitialHeight = greenBars[num].rectTransform.sizeDelta.x;	
		}
		
		// A green channel of 1 keeps the cached width and 0 hides the bar.
		greenBars[num].rectTransform.sizeDelta = new Vector2(verticalsInitialHeight * color.g, greenBars[num].rectTransform.sizeDelta.y);
	}

	private void ShowDots()
	{
		if(OnPresentNewChord != null)
		{
			OnPresentNewChord(presentChord);
		}
	}
	
	public void ChangeDiagram()
	{
		for(int i = 0; i < 6; i ++)
		{
			int fretNumber = presentChord.strings[i];
			
			if(fretNumber == -1)
			{
				greenBars[i].gameObject.SetActive(false);
			}
			else
			{
				greenBars[i].gameObject.SetActive(true);
			}
		}
		
		chordName.text = presentChord.name;

		if(OnPresentNewChord != null)
		{
			// This copy carries every string at 0, so it is sent without the fingering.
			OnPresentNewChord(new AppConstants.Chords (presentChord.root, presentChord.quality, string.Empty, 0,0,0,0,0,0, presentChord.fret, presentChord.barre));
		}

		diagrams.guitarSignalProcessor.ListenChord();
		diagrams.guitarSignalProcessor.correctChordNumber = presentChordNumber;

		// Starts the five-second countdown read by Update.
		startNewChord = Time.time;
	}
}
