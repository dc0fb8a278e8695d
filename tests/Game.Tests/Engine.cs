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
        Prime31.GoogleIAB.Catalogue.Clear();
        Prime31.GoogleIAB.OwnedForTest.Clear();
        Prime31.GoogleIAB.NextPurchaseForTest = null;
        Prime31.GoogleIAB.Calls.Clear();
        GUIStarterAndLoader.currentMenu = AppConstants.MainScreens.None;
        GUIStarterAndLoader.currentSecondaryMenu = AppConstants.SecondaryScreens.None;
        Application.systemLanguage = SystemLanguage.English;
        Application.quitRequested = false;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        NoodlePermissionGranter.Granted = true;
        NoodlePermissionGranter.AnswerGrant = true;
        WarningPopUp.warningActive = false;
        PopupsWindow.popupActive = false;
        PromodePopup.popupActive = false;
        TutorialScript.tutorialState = TutorialScript.Tutorial.None;
        ResetLatencyEstimates();
        // The badge rotation step is read once per session and kept for the process.
        typeof(HotSpotChecker).GetField("loadedSession", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -10);
        EngineSettings.ThrowExceptions = true;
        EngineSettings.RealTime = false;
        Debug.quiet = true;
    }

    /// <summary>The latency estimator keeps its estimates, and the devices it asked the server
    /// about, for the whole process: a test starts with none, as a fresh start does.</summary>
    static void ResetLatencyEstimates()
    {
        foreach (var field in typeof(LatencyEstimator).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
        {
            if (field.FieldType == typeof(TimeSpan?)) field.SetValue(null, null);
            else if (field.FieldType == typeof(bool)) field.SetValue(null, field.Name == "estimatePending");
            else if (field.GetValue(null) is System.Collections.IDictionary known) known.Clear();
        }
        LatencyEstimator.ResetSamples();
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

    /// <summary>Quits and starts the game again, keeping what it saved in PlayerPrefs and the
    /// device's connection.</summary>
    public static void Restart(string micWav = null)
    {
        Player.Session.Quit();   // what the scene saves as it is torn down is kept too
        var saved = PlayerPrefs.All.ToList();
        var reachability = Application.internetReachability;
        Reset();
        Application.internetReachability = reachability;
        Microphone.WavFile = micWav;
        foreach (var pair in saved)
        {
            if (pair.Value is int i) PlayerPrefs.SetInt(pair.Key, i);
            else if (pair.Value is float f) PlayerPrefs.SetFloat(pair.Key, f);
            else PlayerPrefs.SetString(pair.Key, (string)pair.Value);
        }
        Player.Session.Start();
        EngineLoop.RunSeconds(1f);
    }

    /// <summary>Runs frames until the condition holds, giving real time to real requests (at most
    /// ten seconds of it, unless told).</summary>
    public static void RunUntil(Func<bool> condition, int seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            EngineLoop.Step();
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(condition(), "the game did not get there in time");
    }

    public static string Run(string command) { return Player.Session.Execute(command); }

    public static T Find<T>() where T : Component { return UnityEngine.Object.FindObjectOfType<T>(); }

    /// <summary>A WAV of a plucked-string-like tone (five harmonics) at a MIDI note, cents off.</summary>
    public static string Tone(float midi, float cents = 0f, float seconds = 6f)
    {
        return Wav("tone_" + midi + "_" + cents + "_" + seconds, seconds, 0.15, 0.7, 5, 0, midi + cents / 100f);
    }

    /// <summary>A WAV of a chord strummed every two seconds, its notes fading out.</summary>
    public static string Strum(params int[] notes)
    {
        return Wav("strum_" + string.Join("_", notes), 60f, 0.08, 0.6, 4, 1.5, notes.Select(n => (float)n).ToArray());
    }

    /// <summary>A WAV of plucked notes (MIDI note, start second, level), each ringing until a note
    /// starts more than 0.1 s after it, so a strum's strings ring together.</summary>
    public static string Melody(string name, float seconds, params (int midi, float start, float level)[] notes)
    {
        var path = Path.Combine(Path.GetTempPath(), name + ".wav");
        int rate = 44100;
        var samples = new float[(int)(rate * seconds)];
        foreach (var note in notes)
        {
            var next = notes.Where(n => n.start > note.start + 0.1f).Select(n => n.start).DefaultIfEmpty(seconds).Min();
            for (int i = (int)(note.start * rate); i < (int)(next * rate) && i < samples.Length; i++)
            {
                double t = i / (double)rate - note.start;
                samples[i] += (float)(0.15 * note.level * Math.Exp(-t * 1.5) * Partials(note.midi, t, 5, 0.7));
            }
        }
        WavFile.Write(path, samples, 1, rate);
        return path;
    }

    /// <summary>The samples of a chord strummed every two seconds, as Strum writes them.</summary>
    public static float[] StrumSamples(float seconds, params int[] notes)
    {
        return Samples(seconds, 0.08, 0.6, 4, 1.5, notes.Select(n => (float)n).ToArray());
    }

    static string Wav(string name, float seconds, double gain, double rolloff, int harmonics, double decay, params float[] notes)
    {
        var path = Path.Combine(Path.GetTempPath(), name + ".wav");
        if (File.Exists(path)) return path;
        WavFile.Write(path, Samples(seconds, gain, rolloff, harmonics, decay, notes), 1, 44100);
        return path;
    }

    static float[] Samples(float seconds, double gain, double rolloff, int harmonics, double decay, float[] notes)
    {
        int rate = 44100;
        var samples = new float[(int)(rate * seconds)];
        for (int i = 0; i < samples.Length; i++)
        {
            double t = (double)(i % (2 * rate)) / rate, v = 0;
            foreach (var note in notes) v += Partials(note, (double)i / rate, harmonics, rolloff);
            samples[i] = (float)(gain * Math.Exp(-t * decay) * v);
        }
        return samples;
    }

    /// <summary>A note's partials at a time: each harmonic `rolloff` times the one below.</summary>
    static double Partials(double midi, double time, int harmonics, double rolloff)
    {
        double f = 440.0 * Math.Pow(2, (midi - 69) / 12), v = 0;
        for (int h = 1; h <= harmonics; h++) v += Math.Pow(rolloff, h - 1) * Math.Sin(2 * Math.PI * f * h * time);
        return v;
    }
}
