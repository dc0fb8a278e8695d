/*
 * Counts app launches with and without network reachability, keeps those counts in PlayerPrefs,
 * and forwards settings and tuning events to the FlurryStuff and FacebookStuff singletons. Awake
 * registers the singleton, subscribes to the two TunerHistory events and records reachability.
 * Start folds three separate counter keys into one combined "Internet" string and parses that
 * string back into the properties. The Init coroutine then bumps one counter and, only when the
 * network is reachable, starts both services and sends the launch metrics.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MetricsManager : SingletonBehaviour<MetricsManager> {
    /// <summary>
    /// Reachability snapshot set in Awake and refreshed by Init. It gates service start-up, the
    /// launch metrics and both NewTuning methods, but not the two tuning-event handlers.
    /// </summary>
    private bool thereIsConnection = false;

    /// <summary>
    /// Number of launches whose Init saw the network as reachable; persisted as the second field of
    /// the combined string.
    /// </summary>
    public int internetYes { get; set; }

    public int internetNo { get; set; }

    /// <summary>
    /// Launch total (yes plus no) when the last connectivity report was sent, or 0 before any
    /// report. It is persisted as the first field and keeps each report tier from firing twice.
    /// </summary>
    public int internetSended { get; set; }

    private void Awake() {
        RegisterSingleton();

        // OnDestroy removes both handlers, so events raised later do not call into a destroyed
        // instance.
        TunerHistory.OnOnceOneStringTuned += OnceOneStringTuned;
        TunerHistory.OnAllStringsTuned += AllStringsTuned;

        if (Application.internetReachability != NetworkReachability.NotReachable) {
            thereIsConnection = true;
        } else {
            thereIsConnection = false;
        }
    }

    private void OnDestroy() {
        TunerHistory.OnOnceOneStringTuned -= OnceOneStringTuned;
        TunerHistory.OnAllStringsTuned -= AllStringsTuned;

        UnregisterSingleton();
    }

    private void Start() {
        internetYes = PlayerPrefs.GetInt("InternetYes", 0);
        internetNo = PlayerPrefs.GetInt("InternetNo", 0);
        internetSended = PlayerPrefs.GetInt("InternetSended", 0);
        // Legacy values are copied into the combined string only when both separate counters are
        // non-zero; otherwise any existing combined value stays as it is. The separate keys are
        // deleted either way.
        if (internetYes != 0 && internetNo != 0) {
            PlayerPrefs.SetString("Internet", internetSended + "," + internetYes + "," + internetNo);
        }

        PlayerPrefs.DeleteKey("InternetYes");
        PlayerPrefs.DeleteKey("InternetNo");
        PlayerPrefs.DeleteKey("InternetSended");
        PlayerPrefs.Save();

        int[] temp = new int[3];
        // The format is "sent,yes,no" and defaults to zeros; a part that fails int.TryParse
        // becomes 0. Example: "12,8,4" gives internetSended 12, internetYes 8 and internetNo 4.
        string[] tempPref = PlayerPrefs.GetString("Internet", "0,0,0").Split(",".ToCharArray());
        for (int i = 0; i < temp.Length; i++) {
            int.TryParse(tempPref[i], out temp[i]);
        }

        internetSended = temp[0];
        internetYes = temp[1];
        internetNo = temp[2];

        StartCoroutine(Init());
    }

    private IEnumerator Init() {
        // Reachability is read again before the one-second wait, and this value replaces the one
        // from Awake for the rest of the session.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            thereIsConnection = true;
        } else {
            thereIsConnection = false;
        }

        yield return new WaitForSeconds(1f);

        // The new count goes to the combined string; the separate keys that Start folds in are
        // read for older saves only, and deleted on every start.
        try {
            if (thereIsConnection) {
                // Exactly one counter grows per launch, so yes plus no is the number of launches
                // counted in the combined string.
                internetYes += 1;
            } else {
                internetNo += 1;
            }
            PlayerPrefs.SetString("Internet", internetSended + "," + internetYes + "," + internetNo);
        } catch (Exception e) {
            Debug.Log(string.Empty + e);
        }

        // Flurry is initialised before FlurryMetrics sends through it. Each service has its own
        // try block, so an exception from one still lets the other start; errors are only logged.
        if (thereIsConnection) {
            try {
                SingletonBehaviour<FlurryStuff>.GetInstance().Init();
                FlurryMetrics();
            } catch (Exception e) {
                Debug.Log(string.Empty + e);
            }

            try {
                SingletonBehaviour<FacebookStuff>.GetInstance().Init();
            } catch (Exception e) {
                Debug.Log(string.Empty + e);
            }
        }
    }

    /// <summary>
    /// Sends the hand, session-start and settings values. It also sends at most one connectivity
    /// report per launch: the percentage of counted launches that were reachable, tagged with the
    /// tier the launch total has reached.
    /// </summary>
    private void FlurryMetrics() {
        if (SingletonBehaviour<GuitarTunaSettings>.Instance.rightHand) {
            SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Hand", "Hand", "Right");
        } else {
            SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Hand", "Hand", "Left");
        }

        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Session start");

        // The tiers are 10, 30 and 100 launches. Example: yes 8, no 4 and sent 0 give a total of
        // 12, so sent becomes 12 and Internet_10 carries 8/12*100 = 66.7, formatted as "67". Later
        // totals from 13 to 29 match no branch. At a total of 30, sent 12 is below 30, so
        // Internet_30 fires and sent becomes 30. A tier is skipped if the total passes it before a
        // reachable launch.
        if (internetSended == 0 && thereIsConnection && (internetNo + internetYes) >= 10 && (internetNo + internetYes) < 30) {
            internetSended = internetYes + internetNo;
            SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Internet_Sended", "Internet_10", ((float)internetYes / (float)internetSended * 100f / 1f).ToString("F0"));
        } else if (internetSended < 30 && thereIsConnection && (internetNo + internetYes) >= 30 && (internetNo + internetYes) < 100) {
            internetSended = internetYes + internetNo;
            SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Internet_Sended", "Internet_30", ((float)internetYes / (float)internetSended * 100f / 1f).ToString("F0"));
        } else if (internetSended < 100 && thereIsConnection && (internetNo + internetYes) >= 100) {
            internetSended = internetYes + internetNo;
            SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Internet_Sended", "Internet_100", ((float)internetYes / (float)internetSended * 100f / 1f).ToString("F0"));
        }

        // Saved again because a report above may have changed internetSended.
        PlayerPrefs.SetString("Internet", internetSended + "," + internetYes + "," + internetNo);

        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("NoteConvention", "NoteConvention", SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage.ToString());
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("ProAccuracy", "ProAccuracy", SingletonBehaviour<GuitarTunaSettings>.Instance.proAccuracy.ToString());
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Headstock", "Acoustic", SingletonBehaviour<GuitarTunaSettings>.Instance.acousticHeadstock.ToString());
    }

    /// <summary>
    /// Reports the tuning chosen in TuningsAndInstruments, not the tuning argument; the argument is
    /// used only to spell out a custom guitar tuning. The default guitar tuning sends nothing, and
    /// nothing is sent without a connection.
    /// </summary>
    public void NewTuningFlurry(TuningsAndInstruments.Instrument instrument, int[] tuning) {
        if (thereIsConnection) {
            if (SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning != TuningsAndInstruments.DefaultGuitarTuning && SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning != TuningsAndInstruments.CustomGuitarTuning) {
                // Substring(4) drops the first four characters, so the tuning name must be at
                // least four characters long.
                SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Alternative Tuning", instrument.ToString(), SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning.Substring(4));
                SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Alternative Tuning", "Tuning", instrument.ToString());
            } else if (SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning == TuningsAndInstruments.CustomGuitarTuning) {
                // Builds six note-plus-octave tokens joined by spaces, using the naming convention
                // from GuitarTunaSettings. tuning needs at least six entries here.
                SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Alternative Tuning", "Custom", Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(tuning[0], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp) + Drasaren.WelEvaluator.Tuner2.GetOctave(tuning[0]) + " " + Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(tuning[1], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp) + Drasaren.WelEvaluator.Tuner2.GetOctave(tuning[1]) + " " + Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(tuning[2], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp) + Drasaren.WelEvaluator.Tuner2.GetOctave(tuning[2]) + " " + Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(tuning[3], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp) + Drasaren.WelEvaluator.Tuner2.GetOctave(tuning[3]) + " " + Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(tuning[4], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp) + Drasaren.WelEvaluator.Tuner2.GetOctave(tuning[4]) + " " + Drasaren.WelEvaluator.Tuner2.GetLocalizedNoteName(tuning[5], SingletonBehaviour<GuitarTunaSettings>.Instance.conventionLanguage, SingletonBehaviour<GuitarTunaSettings>.Instance.ConventionSharp) + Drasaren.WelEvaluator.Tuner2.GetOctave(tuning[5]));
                SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Alternative Tuning", "Tuning", "Custom guitar");
            }
        }
    }

    /// <summary>
    /// Facebook counterpart with the same three cases: an alternative tuning sends the instrument
    /// and the trimmed name, a custom guitar tuning sends only the instrument, and the default
    /// tuning sends nothing.
    /// </summary>
    public void NewTuningFacebook(TuningsAndInstruments.Instrument instrument) {
        if (thereIsConnection) {
            if (SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning != TuningsAndInstruments.DefaultGuitarTuning && SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning != TuningsAndInstruments.CustomGuitarTuning) {
                SingletonBehaviour<FacebookStuff>.Instance.SendEvent("Alt. tuning selected", "Instrument", instrument.ToString(), "Tuning", SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning.Substring(4));
            } else if (SingletonBehaviour<TuningsAndInstruments>.Instance.choosedTuning == TuningsAndInstruments.CustomGuitarTuning) {
                SingletonBehaviour<FacebookStuff>.Instance.SendEvent("Custom Tuning Guitar", "Instrument", instrument.ToString());
            }
        }
    }

    /// <summary>
    /// Unlike the NewTuning methods, this handler sends whatever thereIsConnection holds.
    /// tuningName needs at least four characters for Substring(4).
    /// </summary>
    private void OnceOneStringTuned() {
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("TunedOneString");
        SingletonBehaviour<FacebookStuff>.Instance.SendEvent("TunedOneString", "Instrument", SingletonBehaviour<GuitarTunaSettings>.Instance.tunerInstrument.ToString(), "Tuning", SingletonBehaviour<GuitarTunaSettings>.Instance.tuningName.Substring(4));
    }

    private void AllStringsTuned() {
        SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("TunedSuccess");
        SingletonBehaviour<FacebookStuff>.Instance.SendEvent("TunedSuccess", "Instrument", SingletonBehaviour<GuitarTunaSettings>.Instance.tunerInstrument.ToString(), "Tuning", SingletonBehaviour<GuitarTunaSettings>.Instance.tuningName.Substring(4));
    }
}
