/*
 * Runs a tap-and-strum chord quiz in which the player places dots on a six-string, four-fret
 * diagram and strums to answer. While a finger or mouse button is down, Update raycasts the UI
 * each frame and records the touched fret per string in stringsSwiped. On release it treats one
 * touched string as placing, moving or removing a dot, and two or more as a strum. A strum grades
 * the touched range against rightChord, and CheckTapAnswer reports the outcome to Diagrams.
 * Present stores the target chord and clears the board; ChangeDiagram labels it and turns on input
 * through isActive.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class Diagram3rd : MonoBehaviour
{
	public Diagrams diagrams;
	/// <summary>
	/// Fret hit areas indexed [string 0..5, fret 0..3], found in Awake and used as dot positions by
	/// ShowChord.
	/// </summary>
	private RectTransform[,] colliders = new RectTransform[6,4];
	public bool isActive;
	public Text[] fretNumber;
	public Text[] topLabels;
	public Image[] strings;
	public GameObject[] dotsGO;
	
	public GameObject topBarFull;
	
	public Text chordName;
	
	private bool clicked = false;
	/// <summary>
	/// Count of strings touched in the current gesture; it is recomputed on release and set back to
	/// 0 on every path.
	/// </summary>
	private int howManyStrings;
	private RaycastHit hit;
	private RaycastResult result;
	private int fretStarting; 
	private AppConstants.Chords rightChord;
	private AppConstants.Chords tapChord;
	
	/// <summary>
	/// Per string, the fret number parsed from the last collider touched during the gesture, or 0
	/// when untouched.
	/// </summary>
	private int[] stringsSwiped = new int[6];
	/// <summary>
	/// Per string, the fret where the player has placed a dot, or 0 for none; the strum compares
	/// these with rightChord.
	/// </summary>
	private int[] dotsPressed = new int[6];
	
	private PointerEventData pointerEventData = new PointerEventData(null);
	private List<RaycastResult> results = new List<RaycastResult>();
	private GraphicRaycaster graphicRaycaster;


	void Awake()
	{
		Diagrams.OnResetChord += Reset;
		Diagrams.OnShareChord += Shake;
		Diagrams.OnPresentNewChord += Present;

		// The player's answer, filled by TapNote during a strum and compared string by string in
		// CheckTapAnswer.
		tapChord = new AppConstants.Chords(0,ChordTools.ChordType.None, string.Empty, 0,0,0,0,0,0, 0, 0);

		isActive = false;

		graphicRaycaster = GameObject.Find("Canvas").gameObject.GetComponent<GraphicRaycaster>();
		
		for(int i = 0; i < 6; i ++)
		{
			for(int j = 0; j < 4; j ++)
			{
				// Children are named by number, so "Root/Notes/3/2" is string index 2, fret index
				// 1; CheckHit and Update read these names back as numbers.
				colliders[i,j] = transform.Find("Root/Notes/" + (i + 1) + "/" + (j + 1)) as RectTransform;
			}
		}
	}
	
	void OnDestroy()
	{
		Diagrams.OnResetChord -= Reset;
		Diagrams.OnShareChord -= Shake;
		Diagrams.OnPresentNewChord -= Present;
	}

	void OnEnable ()
	{
		Hand();
	}
	
	/// <summary>
	/// Mirrors the diagram for the handedness setting. In right-hand mode dot 0 must lie right of
	/// dot 2 and otherwise left; when the order already matches, the method returns early, so
	/// calling it again on each OnEnable does not flip the diagram back.
	/// </summary>
	private void Hand()
	{
		if(GuitarTunaSettings.Instance.rightHand)
		{
			if(dotsGO[0].transform.localPosition.x > dotsGO[2].transform.localPosition.x)
				return;
		}
		else
		{
			if(dotsGO[0].transform.localPosition.x < dotsGO[2].transform.localPosition.x)
				return;
		}
		
		Vector3 savedPos;
		
		// 6 / 2f is 3, so i runs 0, 1, 2 and swaps the pairs (0,5), (1,4) and (2,3), so each
		// element is moved once.
		for(int i = 0; i < 6 / 2f; i ++)
		{
			savedPos = topLabels[6 - 1 - i].transform.localPosition;
			topLabels[6 - 1 - i].transform.localPosition = topLabels[i].transform.localPosition;
			topLabels[i].transform.localPosition = savedPos;
			
			savedPos = strings[6 - 1- i].transform.localPosition;
			strings[6 - 1 - i].transform.localPosition = strings[i].transform.localPosition;
			strings[i].transform.localPosition = savedPos;
			
			savedPos = dotsGO[6 - 1- i].transform.localPosition;
			dotsGO[6 - 1 - i].transform.localPosition= dotsGO[i].transform.localPosition;
			dotsGO[i].transform.localPosition= savedPos;

			colliders[6 - 1 - i, 0].transform.parent.localEulerAngles = new Vector3(180f, 0f, 180f);
			colliders[i, 0].transform.parent.localEulerAngles = new Vector3(180f, 0f, 180f);

			for(int j = 0; j < 4; j ++)
			{
				colliders[6 - 1 - i, j].transform.localEulerAngles = new Vector3(180f, 0f, 0f);
				colliders[i, j].transform.localEulerAngles = new Vector3(180f, 0f, 0f);
			}
		}
	}
	
	/// <summary>
	/// Only resets the board and starts the flip; the name, fret labels and isActive are set later
	/// in ChangeDiagram.
	/// </summary>
	public void Present(AppConstants.Chords A, int B = 0)
	{
		rightChord = A;
		
		chordName.text = string.Empty;
		
		Clear();
		
		GetComponent<Animation>().Play ("FlipDiagram");
	}

	public void Reset()
	{
		chordName.text = string.Empty;
		
		Clear();
		
		isActive = false;
	}
	
	/// <summary>
	/// After 0.25 s, compares the strummed answer with the target. On any mismatch it marks the
	/// wrong strings red, removes the dots, shows the correct chord and calls ChangeChord 0.9 s
	/// after that; otherwise it removes the dots and reports a correct answer.
	/// </summary>
	private IEnumerator CheckTapAnswer()
	{
		yield return new WaitForSeconds(0.25f);
		
		bool isWrong = false;
		
		// Loops over rightChord's strings, so tapChord.strings must be at least as long.
		for(int i = 0; i < rightChord.strings.Length; i ++)
		{
			if(rightChord.strings[i] != tapChord.strings[i])
			{
				isWrong = true;
				WrongDot(i);
			}
		}
		
		if(isWrong)
		{
			ExplodeDots();
			
			yield return new WaitForSeconds(0.2f);
			
			diagrams.WrongAnswer();
			
			yield return new WaitForSeconds(0.3f);
			
			ShowChord(rightChord);
			
			yield return new WaitForSeconds(0.3f);
			
			yield return new WaitForSeconds(0.6f);
			
			diagrams.ChangeChord();
		}
		else
		{
			ExplodeDots();
			diagrams.CorrectAnswer();
		}
	}
	
	
	private void CheckResult()
	{
		StartCoroutine(CheckTapAnswer());		
	}
	
	/// <summary>
	/// B is the string index and A the fret, with 0 for open and -1 for not strummed.
	/// </summary>
	private void TapNote(int B, int A)
	{
		if(tapChord.strings != null)
			tapChord.strings[B] = A;
	}
	
	private void Clear()
	{
		howManyStrings = 0;
		
		for (int i = 0; i < 6; i++)
		{
			dotsGO[i].SetActive(false);
			ColorizeString(0, i);
			stringsSwiped[i] = 0;
			dotsPressed[i] = 0;
		}
	}
	
	/// <summary>
	/// A shows (true) or hides the dot on string B, and C is the world position used when showing.
	/// D picks the mode: 0 shows a new dot, 1 hides the current dot and shows it at C after 0.25 s,
	/// and 2 turns a show request into a hide.
	/// </summary>
	private IEnumerator DisplayDot(bool A, int B, Vector3 C, int D = 0)
	{
		GameObject aGO = dotsGO[B];
		
		if(D == 1 && A)
		{
			// This inner hide passes D = 1, so it leaves the top label alone, and the label is
			// cleared again when the dot reappears.
			StartCoroutine(DisplayDot(false, B, Vector3.zero, D));
			
			yield return new WaitForSeconds(0.25f);
		}
		else if(D == 2 && A)
		{
			A = false;
		}
		
		ThingsResizer TR;
		ThingsTransChanger TTC;
		
		TR = aGO.GetComponent<ThingsResizer>();
		TTC = aGO.GetComponent<ThingsTransChanger>();
		
		// A hide grows the dot from scale 1 to 3 while fading alpha from 255 to 0, then
		// deactivates it; a show does the reverse from scale 3 and alpha 0.
		if(!A)	
		{
			TR.defaultValue = 1;
			TR.endValue = 3;
			TR.hideAfterAnimation = true;
			TTC.defaultTrans = 255;
			TTC.endTrans = 0;
			
			if(D != 1)
				topLabels[B].text = "O";
		}
		else
		{
			aGO.SetActive(true);
			aGO.transform.position = C;
			TR.defaultValue = 3;
			TR.endValue = 1;
			TR.hideAfterAnimation = false;
			TTC.defaultTrans = 0;
			TTC.endTrans = 255;
			
			aGO.GetComponent<Image>().color = Color.white;
			
			topLabels[B].text = string.Empty;
		}
		
		TR.Animate();
		TTC.Animate();
	}
	
	private void ExplodeDots()
	{
		for(int i = 0; i < 6; i ++)
		{
			StartCoroutine(DisplayDot(false, i, Vector3.zero));
		}
	}
	
	/// <summary>
	/// C selects the state of string B: 0 is neutral open ("O", grey), 1 and 2 are correct (green,
	/// label unchanged), 3 is not strummed ("X", grey) and 4 is wrong ("X", red).
	/// </summary>
	private void ColorizeString(int C, int B)
	{
		switch(C)
		{
		case 0: topLabels[B].text = "O"; strings[B].color = new Color32(176,176,176,255); break;
		case 1:
		case 2: strings[B].color = Color.green; break;
		case 3: topLabels[B].text = "X"; strings[B].color = new Color32(176,176,176,255); break;
		case 4: topLabels[B].text = "X"; strings[B].color = Color.red;	break;
		}
	}
	
	
	
	void Update ()
	{
		// Input is read only while this board is active in game type 3 and no pause or end screen
		// is showing; a strum sets isActive false until the next ChangeDiagram.
		if(Games.gameType == 3 && isActive && !Games.activePause && !Games.activeEndScreen)
		{
			if(Input.touchCount > 0)
			{
				// Every touch is raycast and only the topmost UI hit counts, so several fingers
				// can mark several strings in one frame.
				for(int i = 0 ; i < Input.touchCount; i ++)
				{
					pointerEventData.position = Input.GetTouch(i).position;
					results.Clear();
					graphicRaycaster.Raycast(pointerEventData, results);
					
					if(results.Count > 0)
					{
						result = results[0];
						CheckHit(result);
					}
				}
			}
			else
			if(Input.GetMouseButton(0))
			{
				pointerEventData.position = Input.mousePosition;
				results.Clear();
				graphicRaycaster.Raycast(pointerEventData, results);
				
				
				if(results.Count > 0)
				{
					result = results[0];
					CheckHit(result);
				}
			}
			else
			if(clicked)
			{
				// Reached on the first frame with no touch and no mouse button after contact, so
				// the whole gesture is judged once on release.
				clicked = false;
				
				// Strings whose collider name did not parse to a number hold 0 here and are not
				// counted.
				for(int i = 5; i >= 0; i --)
				{
					if(stringsSwiped[i] != 0)
						howManyStrings ++;
				}
				
				if(howManyStrings == 1)
				{
					howManyStrings = 0;

					// result holds the hit from the last frame of contact, so a single-string tap
					// is judged where the finger lifted.
					if(result.gameObject.transform.parent != null)
					{
						string A = result.gameObject.transform.parent.name;
						int B = 0;
					
						int.TryParse(A, out B);
					
						if((B >= 1) && (B <= 6))
						{
							bool C = dotsGO[B - 1].activeSelf;
							
							int D = 0;
							
							// D = 2 when the tapped fret already holds this string's dot (remove
							// it), 1 when the string has a dot elsewhere (move it), and 0 when it
							// has none (add one).
							if(C)
							{
								if(dotsGO[B - 1].transform.position == result.gameObject.transform.position)
								{
									D = 2;
								}
								else
								{
									D = 1;
								}
							}
							else
							{
								D = 0;
							}
						
							// A removal records no fret for the string; otherwise the tapped fret
							// becomes the string's pressed fret.
							if(D != 2)
							{
							
								dotsPressed[B - 1] = stringsSwiped[B-1];
							}
							else
							{
							
								dotsPressed[B - 1]  = 0;
							}
							
							StartCoroutine(DisplayDot(true, B - 1, result.gameObject.transform.position, D));
							
							int E = 0;
						
							int.TryParse(result.gameObject.transform.name, out E);
							
							if(D == 0)
							{
							
								StartCoroutine(PlayNote(B - 1, E, fretStarting, 0));
							}
							else if(D == 1)
								StartCoroutine(PlayNote(B - 1, E, fretStarting, 0.25f));
							}
					}
				}
				else if(howManyStrings >= 2)
				{
					isActive = false;
					
					int firstString = -1;
					int lastString = -1;
					
					// firstString is the lowest touched index and lastString the highest; strings
					// between them count as strummed even if the finger skipped them.
					for(int i = 0; i < 6; i ++)
					{
						if(stringsSwiped[i] != 0)
						{
							if(firstString == -1)
							{
								firstString = i;
							}
							else
							{
								lastString = i;
							}
						}
					}

					if(Games.levelNumber == 2 || Games.levelNumber == 6 || Games.levelNumber == 7)
					{
						if(howManyStrings == 3)
						{
							// Each column records whether that string is touched and sounds in the
							// target chord (not -1): first string adds 1, first + 1 adds 10 and
							// last adds 100. For example, touched strings 0, 1, 2 with strings[2]
							// = -1 give 11, which narrows the strum to strings 0 and 1, while 110
							// narrows it to the upper two.
							int A_Ways = 0;

							if(rightChord.strings[firstString] != -1 && stringsSwiped[firstString] != 0)
								A_Ways = 1;

							if(rightChord.strings[firstString +1] != -1 && stringsSwiped[firstString + 1] != 0)
								A_Ways += 10;

							if(rightChord.strings[lastString] != -1 && stringsSwiped[lastString] != 0)
								A_Ways += 100;

							if(A_Ways == 11)
							{
								lastString = firstString + 1;
							}
							else if(A_Ways == 110)
							{
								firstString = lastString - 1;
							}
						}
					}
					
					for(int i = 0; i < 6; i ++)
					{
						// Inside the strum range the string is graded with its pressed fret, where
						// 0 means open. Outside the range it is recorded as -1, which is correct
						// only where the chord has that string at -1.
						if(i >= firstString && i <= lastString)
						{
							TapNote(i, dotsPressed[i]); 
							StartCoroutine(ShakeString(i));
							
							stringsSwiped[i] = 0;
							
							if(rightChord.strings[i] == dotsPressed[i])
							{
								ColorizeString(1, i);
							}
							else
							{
								ColorizeString(4, i);
								WrongDot(i);
							}
						}
						else
						{
							ColorizeString(3, i);
							TapNote(i, -1);
						}
						
						dotsPressed[i] = 0;
					}
					
					howManyStrings = 0;
					
					CheckResult();
				}
				
				howManyStrings = 0;
				
				for(int i = 0; i < 6; i ++)
				{
					stringsSwiped[i] = 0;
				}
			}
		}
	}
	
	/// <summary>
	/// Only collider parents named "1" to "6" are mapped to string indices 0 to 5; any other hit is
	/// ignored.
	/// </summary>
	private void CheckHit(RaycastResult A)
	{
		string B = A.gameObject.transform.parent.name;
		string C = A.gameObject.transform.name;
		
		switch (B)
		{
		case "1":
			Click(0, C);
			break;
		case "2":
			Click(1, C);
			break;
		case "3":
			Click(2, C);
			break;
		case "4":
			Click(3, C);
			break;
		case "5":
			Click(4, C);
			break;
		case "6":
			Click(5, C);
			break;
		}
	}
	
	/// <summary>
	/// Sets clicked so the release branch in Update runs, and stores the fret named by B for string
	/// A, replacing any earlier fret touched in the same gesture.
	/// </summary>
	private void Click(int A, string B)
	{
		clicked = true;
		
		int i = 0;
		
		int.TryParse(B, out i);
		
		if(stringsSwiped[A] == 0)
		{
			stringsSwiped[A] = i;
		}
		else	
			stringsSwiped[A] = i;
	}
	
	private IEnumerator PlayNote(int U, int B, int C, float D)
	{
		yield return new WaitForSeconds(D);
	}
	
	private void WrongDot(int A)
	{
		Image a = dotsGO[A].GetComponent<Image>();

		if(a != null)
		{
			a.color = Color.red;
			
			strings[A].color = Color.red;
		}
	}
	
	/// <summary>
	/// Shows the target chord after a wrong answer. First it resets every dot's scale and
	/// transparency to 0, then draws each string as "X" with translucent red for -1, as "O" for 0,
	/// and otherwise places a dot on that fret.
	/// </summary>
	private void ShowChord(AppConstants.Chords A)
	{
		for (int i = 0; i < 6; i++)
		{
			if(dotsGO.Length != 0)
			{
				ThingsResizer TR = dotsGO[i].GetComponent<ThingsResizer>();
				ThingsTransChanger TTC = dotsGO[i].GetComponent<ThingsTransChanger>();
				
				TR.defaultValue = 0;
				TTC.defaultTrans = 0;
				
				TR.Default();
				TTC.Default();
			}

			int B_XaXXX = A.strings[i];
			
			if(B_XaXXX == -1)
			{
				topLabels[i].text = "X";
				strings[i].color = new Color32(255,0,0,75);
				dotsGO[i].SetActive(false);
			}
			else if(B_XaXXX == 0)
			{
				topLabels[i].text = "O";
				strings[i].color = new Color32(176,176,176,255);
				dotsGO[i].SetActive(false);
			}
			else
			{
				topLabels[i].text = string.Empty;
				strings[i].color = new Color32(176,176,176,255);
				// A fret value must be 1 to 4 to index the four collider columns.
				StartCoroutine(DisplayDot(true, i, colliders[i, B_XaXXX - 1].transform.position));
			}
		}
	}

	public void ChangeDiagram()
	{
		Clear();
		
		chordName.text = rightChord.name;
		
		fretStarting = rightChord.fret;
		
		// The full top bar is shown only for fret 0.
		if(fretStarting == 0)
		{
			topBarFull.SetActive(true);
		}
		else
		{
			topBarFull.SetActive(false);
		}
		
		for(int i = 0; i < 4; i ++)
		{
			// Labels the four visible frets starting at the chord's base fret. For example, fret 5
			// gives the labels 5, 6, 7 and 8; an open chord (fret 0) starts at 1, as on ChordBoard.
			fretNumber[i].text = (fretStarting + i + (fretStarting == 0 ? 1 : 0)).ToString();
		}
		
		isActive = true;
	}
	
	/// <summary>
	/// Waits 0.1 s, then shakes the string image 3 units around its current x over 0.3 s.
	/// </summary>
	private IEnumerator ShakeString(int index)
	{
		yield return new WaitForSeconds(0.1f);

		ThingsShake TS = strings[index].GetComponent<ThingsShake>();
		
		TS.move = 3;
		TS.defaultPosition = strings[index].transform.localPosition.x;
		TS.deltaTime = 0.05f;
		TS.timeToShake = 0.3f;
		TS.Animate();
	}
	
	public void Shake()
	{
		GetComponent<Animation>().Play("ShakeDiagram");
	}
}
