/*
 * Loads a Guitar Pro file from a fixed local path and parses it with GuitarProReader. It logs the
 * title and tempo, then writes one log entry per track and measure that lists the beats, rests,
 * notes, bends and tempo changes. Start is a coroutine so that the load can finish before parsing
 * begins.
 */
using System.Collections;
using UnityEngine;
using PhoneGuitarTab.Tablature;
using PhoneGuitarTab.Tablature.GuitarPro;

public class TestTabRead : MonoBehaviour {
	

	// Use this for initialization
	IEnumerator Start () 
	{
		string tabURL = "file:///Users/devuser/Desktop/everlong.gp4";
		WWW www = new WWW(tabURL);
		// Yielding the WWW suspends Start until the load completes or fails.
		yield return www;
		if (www.error == null)
		{
			byte[] resultedBytes = www.bytes;
			System.IO.Stream bytesStream = new System.IO.MemoryStream(resultedBytes);
			
			GuitarProSong gpFile = GuitarProReader.Read(bytesStream);

			Debug.Log(gpFile.Header.Tablature.Title + ", tempo = " + gpFile.Header.AdditionalInfo.Tempo);
			for(int trackId = 0; trackId < gpFile.Body.Tracks.Length; ++trackId)
			{
				GuitarProTrack track = gpFile.Body.Tracks[trackId];
				Debug.Log("*** Track " + track.Name);

				for(int measureId = 0; measureId < gpFile.Body.Measures.Length; ++measureId)
				{
					GuitarProMeasure measure = gpFile.Body.Measures[measureId];

					float runningTimeBeats = 0;

					// Measure-track pairs are stored measure by measure: with 3 tracks, track 1 of
					// measure 2 is at index 3 * 2 + 1 = 7.
					MeasureTrack mtp = gpFile.Body.MeasureTrackPairs[gpFile.Body.Tracks.Length * measureId + trackId];
					
					string notesInfo = string.Format("Measure {0} contains {1} events. Time signature {2}/{3}\n", measureId + 1, mtp.Beats.Count, measure.NumeratorSignature, measure.DenominatorSignature);
					for(int b = 0; b < mtp.Beats.Count; ++b)
					{
						GuitarProBeat beat = mtp.Beats[b];

						if(beat.MixTableChange != null && beat.MixTableChange.Tempo != null)
						{
							notesInfo += "Tempo change to " + beat.MixTableChange.Tempo.NewValue + "\n";
						}

						// Each line begins with the beat's start position in quarter-note beats,
						// taken before this beat's length is added.
						notesInfo += runningTimeBeats + " [" + beat.Duration + (beat.DottedNotes ? "." : string.Empty) + "] ";

						if(beat.RestBit)
							notesInfo += "rest\n";
						else if(beat.EmptyBit)
							notesInfo += "empty\n";
						else
						{
							notesInfo += "notes\n";
							
							int noteId = 0;
							// Notes holds only the sounded strings, in string order, so noteId
							// counts the set flags: with Strings false, true, false, true, string
							// 1 reads Notes[0] and string 3 reads Notes[1].
							for(int sid = 0; sid < beat.Strings.Length; ++sid)
							{
								if(beat.Strings[sid])
								{
									GuitarProNote2 note = beat.Notes[noteId];
									notesInfo += "    [" + noteId + "] string = " + sid + ", fret " + note.FretNumber + ", dead = " + note.IsDeadNote
										+ ", ghost = " + note.IsGhostNote + ", tie = " + note.IsTieNote + ", dotted = " + note.IsDotted;
									
									if(note.Effects != null && note.Effects.Bend != null)
									{
										notesInfo += ", bend type " + note.Effects.Bend.Type;
										
										foreach(BendPoint bp in note.Effects.Bend.Points)
										{
											notesInfo += ", pos = " + bp.Position + ", val = " + bp.Value;
										}
									}
									notesInfo += "\n";
									
									++noteId;
								}
							}

							// Lengths are measured in quarter notes, and a dot adds half: a dotted
							// eighth is 0.5 * 1.5 = 0.75.
							float runningBeatAdd = 0;
							switch(beat.Duration)
							{
							case Duration.Half:			runningBeatAdd += 2;			break;
							case Duration.Quarter:		runningBeatAdd += 1;			break;
							case Duration.Eighth:		runningBeatAdd += 0.5f;			break;
							case Duration.Sixteenth:	runningBeatAdd += 0.25f;		break;
							case Duration.ThirtySecond: runningBeatAdd += 0.125f;		break;
							case Duration.SixtyFourth:	runningBeatAdd += 0.0625f;		break;
							}
							if(beat.DottedNotes)
								runningBeatAdd *= 1.5f;
								
							runningTimeBeats += runningBeatAdd;
						}
					}
					Debug.Log(notesInfo);

				}
			}

		}
		else
		{
			Debug.Log(www.error);
		}
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
