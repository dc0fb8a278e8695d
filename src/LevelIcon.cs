/*
 * Shows a level number with a ring fill and a difficulty band. A negative level shows "?" with an
 * empty ring.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class LevelIcon : MonoBehaviour
{
    public Text levelText;

    public Text difficultyText;

    public Image roundedImage;

    public void SetLevel(int level)
    {
        if (level < 0)
        {
            this.levelText.text = "?";
            this.roundedImage.fillAmount = 0f;
            this.difficultyText.text = string.Empty;
            return;
        }
        this.levelText.text = level.ToString();
        // Level 6 fills 0.4 of the ring and reads Intermediate. Unity clamps fillAmount to 1, so
        // any level above 15 shows a full ring.
        this.roundedImage.fillAmount = (float)level / 15f;
        if (level <= 5)
        {
            this.difficultyText.text = Localization.G("Beginner");
            return;
        }
        if (level <= 10)
        {
            this.difficultyText.text = Localization.G("Intermediate");
            return;
        }
        this.difficultyText.text = Localization.G("Advanced");
    }
}
