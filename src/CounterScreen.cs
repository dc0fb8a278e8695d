/*
 * Shows a countdown from 3 when enabled, lowering the number once a second through a
 * self-restarting coroutine, then raises OnCloseCounterScreen and hides itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CounterScreen : MonoBehaviour {
	    
    public Text topText;
    public Text secondsText;
    int secondsLeft = 3;

    #region Callback Infractructure
    public delegate void CounterScreen_Callback();
    public static event CounterScreen_Callback OnCloseCounterScreen;
    #endregion

    void OnEnable() {
        // Game types other than 4, 5 and 6 leave topText as it was.
        switch(Games.gameType) {
            case 4 :
                topText.text = Localization.G("CounterScreen4");
                break;
            case 5 :
                topText.text = Localization.G("CounterScreen5");
                break;
            case 6 :
                topText.text = Localization.G("CounterScreen6");
                break;
        }
        secondsText.text = secondsLeft.ToString();
        StartCoroutine(Counter());
    }

    IEnumerator Counter() {
        yield return new WaitForSeconds(1f);
        // The check comes before the decrement, so from 3 the screen shows 3, 2, 1, 0. The event
        // fires on the fourth tick, about four seconds after enabling.
        if(secondsLeft == 0) {
            if(OnCloseCounterScreen != null) OnCloseCounterScreen();
            // Reset to 3 before the object is hidden. The next OnEnable therefore
            // starts from 3.
            secondsLeft = 3;
            gameObject.SetActive(false);
        } else {
            secondsLeft--;
            secondsText.text = secondsLeft.ToString();

            StartCoroutine(Counter());
        }
    }

}
