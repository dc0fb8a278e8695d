/*
 * On enable, labels the chord count HighScore gives for this star and game type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeChordAmount : MonoBehaviour {

    public int star;
    public Text label;

    void OnEnable() {
        label.text = HighScore.HowManyChords(Games.gameType, star).ToString();
    }

}
