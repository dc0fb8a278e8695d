/*
 * Draws a chord diagram on a board of string columns and four fret rows. It shows x/o markers
 * above the strings, a dot for each fretted string, a stretched dot for a barre, and optional
 * colors per dot. Present is driven by static events from the diagram and present-window classes.
 * It fills the labels, dots and colors from the chord's strings array, stores the barre string,
 * and then calls ChangeHand, which mirrors the layout for handedness and stretches the barre dot.
 * ChangeHand also runs alone when the hand setting changes, reusing the stored barre. Awake must
 * run before Present because it captures the dot size that every reset restores.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordBoard : MonoBehaviour
{
    //Present screen
    public bool isPresentScreenChord = false;

    public Text[] topLabels;
    public Image[] verticals;
    public Image[] dotsSprite;
    public Text[] fretNumbers;
    public GameObject topBar;

    //Current present info
    AppConstants.Chords currentChord;
    /// <summary>
    /// String index of the current barre, 0 for none; Present sets it and ChangeHand reads it to
    /// undo and redo the barre stretch.
    /// </summary>
    int barre = 0;

    //Tones
    GuitarSynthesizer synth;

    //Color
    Color32[] colors = new Color32[]
    {
        new Color32(255, 170, 51, 255), //Orange
        new Color32(218, 82, 225, 255), //Purple
        new Color32(35, 174, 230, 255), //Blue
        new Color32(251, 121, 70, 255)  //Red
    };

    /// <summary>
    /// Recomputed on every Present, so a change of the color setting or of the screen takes effect
    /// on the next chord.
    /// </summary>
    bool showColors = false;

    /// <summary>
    /// Awake overwrites this with the first dot's width; the 50 only stands until then.
    /// </summary>
    float defaultSize = 50f;

    void Awake()
    {
        PresentWindow.OnPresentChord += PresentFromPresentScreen;
        Diagram1st.OnPresentNewChord += Present;
        Diagram4th.OnPresentNewChord += Present;
        Diagram5th.OnPresentNewChord += Present;
        MainLibrary.OnChangeHand += ChangeHand;
        // Read before any barre stretch has widened a dot, so this is the unstretched width that
        // resets and barre widths build on.
        defaultSize = dotsSprite [0].rectTransform.sizeDelta.x;

		// Colors are used only on the library screen with the color setting on.
		showColors = GuitarTunaSettings.Instance.showColorInfo && GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Library;
    }

    void OnDestroy()
    {
        // The events are static, so without unsubscribing, a destroyed board would still be
        // called.
        PresentWindow.OnPresentChord -= PresentFromPresentScreen;
        Diagram1st.OnPresentNewChord -= Present;
        Diagram4th.OnPresentNewChord -= Present;
        Diagram5th.OnPresentNewChord -= Present;
        MainLibrary.OnChangeHand -= ChangeHand;
    }

    void Start()
    {
        // Needs an object tagged Synthesizer carrying a GuitarSynthesizer in the scene;
        // PlayCurrentChord uses the result.
        synth = GameObject.FindWithTag("Synthesizer").GetComponent<GuitarSynthesizer>();
    }

    //Display a chord from the library
    public void PresentFromPresentScreen(AppConstants.Chords A)
    {
        // Boards not flagged for the present screen ignore this event, so only the intended board
        // changes.
        if(!isPresentScreenChord)
        {
            return;
        }

        Present(A);
    }

    //Display a chord from the library
    public void Present(AppConstants.Chords A)
    {
        currentChord = A;

		showColors = GuitarTunaSettings.Instance.showColorInfo && GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Library;

        // Holds one packed counter per fret row 1 to 4. Each fretted string in a row appends its
        // 1-based index as the next decimal digit, with the first string in the ones place.
        // Example: strings 0 and 2 on row 1 give 1, then 1 + 3*10 = 31.
        int[] barreColorStep = new int[4];

        for (int i = 0; i < dotsSprite.Length; i++)
        {
            // Undoes any barre stretch left on this dot from the previous chord.
            dotsSprite[i].rectTransform.sizeDelta = new Vector2(defaultSize, defaultSize);

            // -1 means muted, 0 means open, and 1 or more is the fret row counted from the top of
            // the diagram.
            int fingering = A.strings[i];

            #region Fingering
            if (fingering == -1)
            {
                topLabels[i].text = "x";
                verticals[i].color = new Color32(255, 0, 0, 75);
                dotsSprite[i].gameObject.SetActive(false);
            }
            else if (fingering == 0)
            {
                topLabels[i].text = "o";
                verticals[i].color = new Color32(176, 176, 176, 255);
                dotsSprite[i].gameObject.SetActive(false);
            }
            else
            {
                topLabels[i].text = " ";
                verticals[i].color = new Color32(176, 176, 176, 255);

                if (dotsSprite.Length != 0)
                {
                    dotsSprite[i].gameObject.SetActive(true);
                    Vector3 tempPos = dotsSprite[i].transform.localPosition;
                    // Each fret row sits 170 units below the previous one: row 1 is at y 0, row 3
                    // at -340. Only y changes, so the x set by ChangeHand stays.
                    dotsSprite[i].transform.localPosition = new Vector3(tempPos.x, (fingering - 1) * -170, tempPos.z);
                }

                //Barre hide dot
                if (i < A.barre)
                {
                    // Strings before the barre string that share its fret are covered by the barre
                    // dot, which ChangeHand stretches from the barre string to string 0, so their
                    // own dots are hidden.
                    if (fingering == A.strings[A.barre])
                    {
                        dotsSprite[i].gameObject.SetActive(false);
                    }
                }
            #endregion

                if (showColors)
                {
                    // Fret rows 1 to 4 map to counters 0 to 3.
                    int colorGroup = fingering - 1;

                    // The digit place is chosen by the counter's current size: 0 takes the ones
                    // place, 1 to 9 the tens, 10 to 99 the hundreds, and 100 or more the
                    // thousands.
                    if (barreColorStep[colorGroup] > 99)
                    {
                        barreColorStep[colorGroup] += (i + 1) * 1000;
                    }
                    else if (barreColorStep[colorGroup] > 9)
                    {
                        barreColorStep[colorGroup] += (i + 1) * 100;
                    }
                    else if (barreColorStep[colorGroup] > 0)
                    {
                        barreColorStep[colorGroup] += (i + 1) * 10;
                    }
                    else if (barreColorStep[colorGroup] == 0)
                    {
                        barreColorStep[colorGroup] += (i + 1);
                    }
                    
                }
                else
                {
                    // Resets the dot to white when colors are off, so colors from an earlier chord
                    // do not remain.
                    dotsSprite[i].color = Color.white;
                }
            }
        }

        #region Colors
        if (showColors)
        {
            // currentColor walks the four-color palette in order; prevColor holds a dot count in
            // the empty-row check and a string index when decoding.
            int currentColor = 0;
            int prevColor = 0;

            for (int i = 0; i < 4; i++)
            {
                //Barre
                if (i == 0 && A.barre > 0 && A.quality != ChordTools.ChordType.Seventh9)
                {
                    // On row 0 a barre takes the first color for the barre dot and uses up that
                    // palette slot, and no other row 0 dot is colored in this step. Seventh9
                    // chords skip this branch.
                    dotsSprite[A.barre].color = colors[0];
                    currentColor++;
                }
                else if (barreColorStep[i] == 0)
                {

                    // Only an empty second row triggers this check. The dot counts of rows 3 and 4
                    // are read from their digit counts and summed, and when fewer than three dots
                    // sit there one palette slot is skipped. Example: one dot on row 3 and one on
                    // row 4 give 2, so the next color assigned is the third instead of the second.
                    if (i == 1)
                    {
                        int temp = i +1;


                        if (barreColorStep[temp] > 99)
                        {
                            prevColor = 3;
                        }
                        else if (barreColorStep[temp] > 9)
                        {
                            prevColor = 2;
                        }
                        else if (barreColorStep[temp] > 0)
                        {
                            prevColor = 1;
                        }

                        temp++;

                        if (barreColorStep[temp] > 99)
                        {
                            prevColor += 3;
                        }
                        else if (barreColorStep[temp] > 9)
                        {
                            prevColor += 2;
                        }
                        else if (barreColorStep[temp] > 0)
                        {
                            prevColor += 1;
                        }

                        if (prevColor < 3)
                        {
                            currentColor++;
                        }
                    }
                }
                else
                {

                    // Digits are peeled from the highest place down, so the string added last to a
                    // row gets its color first. Example: 31 gives string 2 the current color,
                    // leaves 1, then gives string 0 the next color.
                    if (barreColorStep[i] > 999)
                    {
                        // Dividing by 1000 and flooring yields the thousands digit, a 1-based
                        // string index; subtracting its value leaves the lower digits for the next
                        // checks.
                        prevColor = Mathf.FloorToInt(barreColorStep[i] * 0.001f) - 1;
                        dotsSprite[prevColor].color = colors[currentColor];
                        currentColor++;
                        barreColorStep[i] -= 1000 * (prevColor + 1);
                    }
                    if (barreColorStep[i] > 99)
                    {
                        prevColor = Mathf.FloorToInt(barreColorStep[i] * 0.01f) - 1;
                        dotsSprite[prevColor].color = colors[currentColor];
                        currentColor++;
                        barreColorStep[i] -= 100 * (prevColor + 1);
                    }
                    if (barreColorStep[i] > 9)
                    {
                        prevColor = Mathf.FloorToInt(barreColorStep[i] * 0.1f) - 1;
                        dotsSprite[prevColor].color = colors[currentColor];
                        currentColor++;
                        barreColorStep[i] -= 10 * (prevColor + 1);
                    }
                    if (barreColorStep[i] > 0)
                    {
                        prevColor = barreColorStep[i] - 1;

                        // Past the fourth palette color, the dot falls back to white.
                        if (prevColor > -1 && currentColor > -1 && prevColor < dotsSprite.Length && currentColor < 4)
                        {
                            dotsSprite[prevColor].color = colors[currentColor];
                        }
                        else
                        {
                            dotsSprite[prevColor].color = Color.white;
                        }
                    
                        currentColor++;
                    }
                }
            }
        }
        #endregion

        //Top bar
        if (A.fret == 0 || A.fret == 1)
        {
            // Shown only when the chord starts at fret 0 or 1.
            topBar.SetActive(true);
        }
        else
        {
            topBar.SetActive(false);
        }

        // Stored in a field before ChangeHand because ChangeHand reads the field rather than a
        // parameter, which lets the hand event reuse it.
        barre = A.barre;
        ChangeHand();
        for (int i = 0; i < 4; i++)
        {
            // Frets 0 and 1 both label the rows 1 to 4; otherwise the rows start at the chord's
            // fret, so fret 5 gives 5, 6, 7, 8.
            if (A.fret == 0)
            {
                fretNumbers[i].text = (A.fret + i + 1).ToString();
            }
            else
            {
                fretNumbers[i].text = (A.fret + i).ToString();

            }
        }
    }

    //Change hand mode: Left/Right
    void ChangeHand()
    {
        // Set to false when the layout already runs the way the hand setting wants, judged from
        // the x of dots 0 and 2; then no mirroring happens. Right hand counts as in order when dot
        // 0 is right of dot 2, left hand when dot 0 is left of it.
        bool tuningsFromLowToHigh = true;

        if (GuitarTunaSettings.Instance.rightHand)
        {
            if (dotsSprite[0].transform.localPosition.x > dotsSprite[2].transform.localPosition.x)
            {
                tuningsFromLowToHigh = false;
            }
        }
        else
        {
            if (dotsSprite[0].transform.localPosition.x < dotsSprite[2].transform.localPosition.x)
            {
                tuningsFromLowToHigh = false;
            }
        }


        Vector3 tmpOldPos;
        Transform child;

        int max = dotsSprite.Length;

        // Restores the normal dot size, centre pivot and place before positions are swapped, so
        // the previous barre stretch does not carry over to the dot it swaps with.
        if (barre != 0)
        {
            dotsSprite[barre].rectTransform.sizeDelta = new Vector2(defaultSize, defaultSize);
            dotsSprite[barre].rectTransform.pivot = new Vector2(0.5f, 0.5f);
            dotsSprite[barre].rectTransform.anchoredPosition3D = new Vector3(verticals[barre].rectTransform.anchoredPosition3D.x, dotsSprite[barre].rectTransform.anchoredPosition3D.y, dotsSprite[barre].rectTransform.anchoredPosition3D.z);
        }

        if (tuningsFromLowToHigh)
        {
            // Swaps element i with its mirror max-1-i, so six strings swap 0↔5, 1↔4 and 2↔3; with
            // an odd count, the middle element swaps with itself.
            for (int i = 0; i < max * 0.5f; i++)
            {
                //The "TOP LABELS" (the x's, the o's)
                child = topLabels[max - 1 - i].transform;
                tmpOldPos = child.localPosition;
                child.localPosition = topLabels[i].transform.localPosition;
                topLabels[i].transform.localPosition = tmpOldPos;

                //The "VERTICALS" (the white lines down)
                child = verticals[max - 1 - i].transform;
                tmpOldPos = child.localPosition;
                child.localPosition = verticals[i].transform.localPosition;
                verticals[i].transform.localPosition = tmpOldPos;

                //The dots
                child = dotsSprite[max - 1 - i].transform;
                tmpOldPos = child.localPosition;
                // Dots swap only x and keep their own y, which holds the fret row.
                child.localPosition = new Vector3(dotsSprite[i].transform.localPosition.x, child.localPosition.y, child.localPosition.z);
                dotsSprite[i].transform.localPosition = new Vector3(tmpOldPos.x, dotsSprite[i].transform.localPosition.y, dotsSprite[i].transform.localPosition.z);

            }
        }

        if (barre != 0)
        {
            // The barre dot is pinned at one edge on its own string and widened toward string 0.
            // For the right hand, the pivot is on the left edge, half a dot left of the string,
            // and the width is verticals[0].x − verticals[barre].x + defaultSize. Example: string
            // 0 at 300, barre string at 100, size 50 → left edge 75, width 250, reaching 325. The
            // left hand mirrors this with the pivot on the right edge.
            if (GuitarTunaSettings.Instance.rightHand)
            {
                dotsSprite[barre].rectTransform.anchoredPosition3D = new Vector3(verticals[barre].rectTransform.anchoredPosition3D.x - defaultSize * 0.5f, dotsSprite[barre].rectTransform.anchoredPosition3D.y, dotsSprite[barre].rectTransform.anchoredPosition3D.z);
                dotsSprite[barre].rectTransform.pivot = new Vector2(0f, 0.5f);
                dotsSprite[barre].rectTransform.sizeDelta = new Vector2(verticals[0].transform.localPosition.x - verticals[barre].transform.localPosition.x + defaultSize, defaultSize);
            }
            else
            {
                dotsSprite[barre].rectTransform.anchoredPosition3D = new Vector3(verticals[barre].rectTransform.anchoredPosition3D.x + defaultSize * 0.5f, dotsSprite[barre].rectTransform.anchoredPosition3D.y, dotsSprite[barre].rectTransform.anchoredPosition3D.z);
                dotsSprite[barre].rectTransform.pivot = new Vector2(1f, 0.5f);
                dotsSprite[barre].rectTransform.sizeDelta = new Vector2(verticals[barre].transform.localPosition.x - verticals[0].transform.localPosition.x + defaultSize, defaultSize);
            }
        }
    }

    //Play the current chord
    public void PlayCurrentChord()
    {
        // Plays the chord that Present stored last; Start must already have found the synthesizer.
        synth.PlayChord(currentChord);
    }

    public void Rotate(bool A)
    {
        if (A)
        {
            // A true turns the board a quarter turn; false turns it back to 0.
            transform.eulerAngles = new Vector3(0f, 0f, 90f);
        }
        else
        {
            transform.eulerAngles = new Vector3(0f, 0f, 0f);
        }

        for (int i = 0; i < dotsSprite.Length; i++)
        {
            // Setting the world rotation back to zero keeps the labels upright after the board
            // turns.
            topLabels[i].transform.eulerAngles = Vector3.zero;
        }

        for (int i = 0; i < 4; i++)
        {
            fretNumbers[i].transform.eulerAngles = Vector3.zero;
        }
    }
}
