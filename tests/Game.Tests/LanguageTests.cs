/*
 * Sets the system language to Swedish and checks that LanguageScript falls back to English and
 * that LocalizeUGUI swaps a label's key for its text, leaving an unknown key in place.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class LanguageTests
{
    [Fact]
    public void LabelsShowTheEnglishTextAndAMissingKeyShowsItself()
    {
        Engine.Reset();
        Application.systemLanguage = SystemLanguage.Swedish;
        new GameObject("Language").AddComponent<LanguageScript>();
        var known = new GameObject("Title").AddComponent<Text>();
        known.text = "settingsMenu";
        known.gameObject.AddComponent<LocalizeUGUI>();
        var unknown = new GameObject("Other").AddComponent<Text>();
        unknown.text = "noSuchKey";
        unknown.gameObject.AddComponent<LocalizeUGUI>();

        // One frame lets the new components start before the texts are read.
        EngineLoop.Step();

        Assert.Equal("English", Localization.language);
        Assert.Equal("Settings", known.text);
        Assert.Equal("noSuchKey", unknown.text);
    }
}
