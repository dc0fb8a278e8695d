/*
 * Picks display colors: by finger id for single notes, and by chord name for chord blocks, with
 * "X" and "O" as special names and the parsed root pitch class for the rest.
 */
using UnityEngine;

public class TabColors : MonoBehaviour
{
    public Color[] singleNoteColorsByFinger;
    public Color[] pitchClassColors;

    public Color xChordBlockColor;
    public Color oChordBlockColor;

    public Color successfullChordBlockColor = Color.green;
    public Color failedChordBlockColor = Color.red;

    public Color GetColorForFingerId(sbyte fingerId)
    {
        // Out-of-range ids use an end of the table. Example: -1 gives entry 0.
        int theId = Mathf.Clamp(fingerId, 0, singleNoteColorsByFinger.Length - 1);
        return singleNoteColorsByFinger[theId];
    }

    public Color GetColorForChordName(string chordFullName)
    {
        if(chordFullName == "X")
        {
            return xChordBlockColor;
        }
        else if (chordFullName == "O")
        {
            return oChordBlockColor;
        }

        int pitchClassIndex = ChordTools.ParseRootPitchClass(chordFullName);

        if(pitchClassIndex == -1)
        {
            // A name whose root cannot be parsed uses the first pitch-class color.
            pitchClassIndex = 0;
        }

        return pitchClassColors[pitchClassIndex];
    }
}
