using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Tests that run the frame loop share the engine's static state, so they run one at a time.</summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

public static class Engine
{
    /// <summary>A fresh scene, clock and PlayerPrefs; exceptions in scripts fail the test.</summary>
    public static void Reset()
    {
        LanleTor.ExerciseAudioHost.Teardown();
        EngineLoop.Reset();
        PlayerPrefs.File = null;
        PlayerPrefs.Clear();
        Microphone.WavFile = null;
        GUIStarterAndLoader.currentMenu = AppConstants.MainScreens.None;
        GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;
        Application.systemLanguage = SystemLanguage.English;
        EngineSettings.ThrowExceptions = true;
        Debug.quiet = true;
    }

    /// <summary>Starts the game as the Player does, past the first-run intro, on the tuner.</summary>
    public static void StartGame(string micWav = null)
    {
        Reset();
        Microphone.WavFile = micWav;
        PlayerPrefs.SetInt("showCarosel", 1);
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);
    }

    /// <summary>Quits and starts the game again, keeping what it saved in PlayerPrefs.</summary>
    public static void Restart()
    {
        var saved = PlayerPrefs.All.ToList();
        Reset();
        foreach (var pair in saved)
        {
            if (pair.Value is int i) PlayerPrefs.SetInt(pair.Key, i);
            else if (pair.Value is float f) PlayerPrefs.SetFloat(pair.Key, f);
            else PlayerPrefs.SetString(pair.Key, (string)pair.Value);
        }
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);
    }

    public static string Run(string command) { return Player.Session.Execute(command); }

    public static T Find<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }

    /// <summary>A WAV of a plucked-string-like tone (five harmonics) at a MIDI note, cents off.</summary>
    public static string Tone(float midi, float cents = 0f, float seconds = 6f)
    {
        var path = Path.Combine(Path.GetTempPath(), "tone_" + midi + "_" + cents + "_" + seconds + ".wav");
        if (File.Exists(path)) return path;
        int rate = 44100;
        double f = 440.0 * Math.Pow(2, (midi - 69 + cents / 100.0) / 12);
        var samples = new float[(int)(rate * seconds)];
        for (int i = 0; i < samples.Length; i++)
        {
            double v = 0;
            for (int h = 1; h <= 5; h++) v += Math.Pow(0.7, h - 1) * Math.Sin(2 * Math.PI * f * h * i / rate);
            samples[i] = (float)(0.15 * v);
        }
        WavFile.Write(path, samples, 1, rate);
        return path;
    }
}
