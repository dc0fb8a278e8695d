/*
 * Cycles five chord-name slots in a ring for a chord-sequence drill. chordList is a queue of
 * upcoming chords, appended by AddChord and taken from the front by RemoveChord. Correct moves
 * each slot on by one animation, ChangeDiagram refills the slot that scrolled off and listens for
 * chordList[0], and the C key also calls Correct.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Diagram6th : MonoBehaviour, Diagrams.IGuitarSignal
{
	public Diagrams diagrams;
	public Text[] chordName;

	private AppConstants.Chords presentChord;
	private List<AppConstants.Chords> chordList;

	/// <summary>
	/// Played in this order starting from the slot at step, so each slot moves down one position.
	/// </summary>
	private string[] animationNames = new string[5] {"ZeroToMinusOne", "OneToZero", "TwoToOne", "ThreeToTwo", "FourToThree"};

	/// <summary>
	/// Index of the slot that scrolled off last, running 0 to 4, or -1 before the first correct
	/// answer.
	/// </summary>
	private int step = -1;

	void Awake()
	{
		chordList = new List<AppConstants.Chords> ();
	}

	void Update()
	{
		if(Input.GetKeyUp(KeyCode.C))
		{
			Correct();
		}
	}

	public void AddChord(AppConstants.Chords _Chord)
	{
		chordList.Add (_Chord);
	}

	public void RemoveChord()
	{
		chordList.RemoveAt (0);
	}

	public void Correct()
	{
		step ++;

		if(step > 4)
			step = 0;

		diagrams.CorrectAnswer();

		int animIndex = 0;
		
		// Visits all five slots once, wrapping past 4. For example, step 3 gives slots 3, 4, 0, 1,
		// 2 the animations 0 to 4.
		for(int i = step; i <= step + 4; i ++)
		{
			int texIndex = i;
			
			if(texIndex > 4)
				texIndex -= 5;
			
			chordName[texIndex].transform.parent.GetComponent<Animation>().Play (animationNames[animIndex]);
			
			animIndex ++;
		}
	}

	public void Wrong()
	{
		diagrams.WrongAnswer();
	}

	/// <summary>
	/// Copies the queued names into the slots in order, so chordName needs at least as many entries
	/// as chordList.
	/// </summary>
	public void Reset()
	{
		step = -1;
		if(chordList != null && chordList.Count > 0)
		{
			for(int i = 0; i < chordList.Count; i ++)
			{
				chordName[i].text = chordList[i].name;
			}
		}
	}

	public void Present()
	{
		ChangeDiagram();
	}
	
	public void ChangeDiagram()
	{
		// The slot at step has scrolled off. It is refilled with chordList[4], so the list must
		// hold at least five chords; the chord to play is the first.
		int wrongNumber = step;

		if(wrongNumber < 0)
			wrongNumber = 4;

		chordName [wrongNumber].text = chordList [4].name;

		ListenChord(chordList[0]);
	}

	private void ListenChord(AppConstants.Chords _Chord)
	{
		diagrams.guitarSignalProcessor.ListenChord();
		// The expected number is the chord's position in RoundChords, or -1 if IndexOf does not
		// find it.
		diagrams.guitarSignalProcessor.correctChordNumber = diagrams.RoundChords.IndexOf(_Chord);
	}
}
