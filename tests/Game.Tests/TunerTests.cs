using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TunerTests
{
    [Fact]
    public void ThePlayedStringIsFoundAndShownInTune()
    {
        Engine.StartGame(Engine.Tone(45));

        EngineLoop.RunSeconds(4f);

        var history = Engine.Find<TunerHistory>();
        Assert.Equal("A", history.letterDisplay.text);
        Assert.Equal(1, history.activeNote);
        Assert.True(history.barLeft.value > 0.9f && history.barRight.value > 0.9f);
        Assert.True(GameObject.Find("Canvas/Fullscreen/TunerMain(Clone)/Headstock/String1/activeImage").activeSelf);
    }

    [Fact]
    public void AStringTunedSharpIsShownAboveTheNote()
    {
        Engine.StartGame(Engine.Tone(45, 30f));

        EngineLoop.RunSeconds(4f);

        var history = Engine.Find<TunerHistory>();
        Assert.Equal("A", history.letterDisplay.text);
        Assert.StartsWith("+", history.needleCents.text);
    }
}
