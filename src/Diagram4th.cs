/*
 * Shows a chord to be played on a real guitar and grades it through the guitar signal processor of
 * Diagrams. Present stores the chord and its number and flips the card. ChangeDiagram then reveals
 * it, raises OnPresentNewChord, starts listening and sets the expected chord number. Correct and
 * Wrong stop listening and report the result to Diagrams.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Diagram4th : MonoBehaviour, Diagrams.IDiagram, Diagrams.IGuitarSignal
{
	public delegate void Diagram4th_Callback<T> (T parameter);
	/// <summary>
	/// Raised from ChangeDiagram with the full chord.
	/// </summary>
	public static event Diagram4th_Callback<AppConstants.Chords> OnPresentNewChord;

	public Diagrams diagrams;
	public Image[] greenBars;
	public Text chordName;
	public ChordBoard chordBoard;

	public AppConstants.Chords presentChord{ get; set;}
	private int presentChordNumber;
	
	/// <summary>
	/// Width of the first highlighted bar, cached once and reused for all six bars.
	/// </summary>
	private float verticalsInitialHeight = -1;
	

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

	public void Correct()
	{
		diagrams.guitarSignalProcessor.listen = false;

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

		// -1 sets no expected chord before the blank all-zero chord is presented.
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
	
	/// <summary>
	/// Scales the bar width by the colour's green channel: Color.green (g = 1) keeps the full
	/// width, while the translucent red (g = 0) shrinks it to 0.
	/// </summary>
	public void HighLightString(int num, Color color)
	{
		greenBars[num].color = color;
		
		if(verticalsInitialHeight < 0)
		{
			verticalsInitialHeight = greenBars[num].rectTransform.sizeDelta.x;	
		}
		
		greenBars[num].rectTransform.sizeDelta = new Vector2(verticalsInitialHeight * color.g, greenBars[num].rectTransform.sizeDelta.y);
	}

	public void ChangeDiagram()
	{
		for(int i = 0; i < 6; i ++)
		{
			// Strings at -1 are not part of the chord and get no bar.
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
			OnPresentNewChord(presentChord);
		}
		
		diagrams.guitarSignalProcessor.ListenChord();
		diagrams.guitarSignalProcessor.correctChordNumber = presentChordNumber;
	}
}
