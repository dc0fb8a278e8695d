/*
 * Keeps a process-wide estimate of audio input latency and of the delay from playback to
 * microphone, chosen from several sources. UpdateLatencySample feeds measured delays into a
 * 16-slot ring of samples, whose median becomes the measured value. DefaultRoundTripLatency falls
 * back in order to an override, a server value, the last reliable measurement, a table keyed on
 * sample rates and device names, and finally a fixed 150 ms. RequestServerLatency serializes
 * device diagnostics into a JSON key and sends it once per key through LatencyUpdater;
 * ApplyServerLatency caches the reply under that key. Audio manager change events and
 * NotifyCriticalChange reach CriticalParameterChanged, which clears samples and cached values so
 * estimation restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public static class LatencyEstimator
{
    private const int MinimumSampleCount = 3;
    private const float SampleIntervalSeconds = 2;
    private const float ReliabilityThreshold = 0.5F;
    /// <summary>
    /// Set on every UpdateLatencySample call. While false, RoundTripLatency ignores the measurement
    /// and no samples are recorded.
    /// </summary>
    private static bool playbackAudibleInMic = false;
    /// <summary>
    /// Static initializers run in textual order, so SampleCapacity is still 0 when these two lists
    /// are created. They start with no reserved capacity and grow as samples arrive. sortBuffer is
    /// created after SampleCapacity is set and gets 16 slots.
    /// </summary>
    private static List<float> latencySamples = new List<float>(SampleCapacity);
    private static List<float> reliabilitySamples = new List<float>(SampleCapacity);
    /// <summary>
    /// RoundToInt(15) + 1 = 16 samples. Samples are kept at least 2 s apart, so a full ring spans
    /// 30 s or more.
    /// </summary>
    private static readonly int SampleCapacity = Mathf.RoundToInt(15) + 1;
    private static float[] sortBuffer = new float[SampleCapacity];

    /// <summary>
    /// Index of the most recently written ring slot. It is -1 before the first sample so that the
    /// next write goes to slot 0.
    /// </summary>
    private static int lastSampleIndex = -1;
    private static bool estimatePending = true;
    /// <summary>
    /// Starting at MinValue makes the first differences against these times huge, so the first
    /// audible sample passes the 2 s gate and an early unreliable reading clears the measurement.
    /// </summary>
    private static DateTime lastSampleTime = DateTime.MinValue;
    private static DateTime lastReliableTime = DateTime.MinValue;
    private static DateTime lastUnreliableTime = DateTime.MinValue;
    private static TimeSpan reliableDuration = TimeSpan.FromSeconds(0);
    private static TimeSpan? inputLatencyOverride;
    private static TimeSpan? measuredRoundTripLatency;
    private static TimeSpan? reliableRoundTripLatency;
    private static TimeSpan? serverRoundTripLatency;
    private static TimeSpan? roundTripLatencyOverride;
    private static TimeSpan? heuristicRoundTripLatency;
    private static readonly TimeSpan DefaultInputLatency = TimeSpan.FromMilliseconds(80);
    private static readonly TimeSpan IosLatencyMargin = TimeSpan.FromMilliseconds(5);
    private static readonly TimeSpan FallbackRoundTripLatency = TimeSpan.FromMilliseconds(150);
    private static readonly Dictionary<string, TimeSpan?> serverLatencies = new Dictionary<string, TimeSpan?>();
    private static string diagnosticsKey;
    private static Dictionary<string, object> diagnostics;
    private static bool isRequestPending;

    public static void SetEstimatePending(bool pending)
    {
        estimatePending = pending;
    }

    /// <summary>
    /// Takes one latency reading in seconds. Unreliable readings only update timing state, while
    /// reliable ones may replace the measured and reliable latencies at once. At most one audible
    /// reading every 2 s enters the ring. Once the ring is full while an estimate is pending, the
    /// medians go to OnEstimateReady and pending stays cleared until ResetSamples.
    /// </summary>
    public static void UpdateLatencySample(float latencySeconds, float reliability, float minimumReliability, bool playbackAudible)
    {
        playbackAudibleInMic = playbackAudible;

        DateTime dat = DateTime.Now;
        if (float.IsNaN(reliability) || reliability < minimumReliability)
        {
            lastUnreliableTime = dat;
            // The measurement is dropped if no reliable reading came in the last 3 s or if the
            // latest reliable streak lasted under 6 s. An unreliable reading therefore keeps the
            // old value only right after a long stable run.
            if (dat - lastReliableTime > TimeSpan.FromSeconds(3) ||
                reliableDuration < TimeSpan.FromSeconds(6))
            {
                measuredRoundTripLatency = null;
            }

            return;
        }
        if (playbackAudibleInMic)
        {
            lastReliableTime = dat;
            // The time since the last unreliable reading, which is the length of the current
            // reliable streak.
            reliableDuration = dat - lastUnreliableTime;
        }

        // Until three samples exist, after the measurement was cleared, or while playback is
        // inaudible, each reading replaces the measured value directly instead of waiting for the
        // median.
        if (latencySamples.Count < 3 || measuredRoundTripLatency == null || !playbackAudibleInMic)
        {
            measuredRoundTripLatency = TimeSpan.FromSeconds(latencySeconds);
        }
        // Uses a fixed 0.5 cutoff that does not depend on minimumReliability.
        if (reliability > 0.5F && playbackAudibleInMic)
        {
            reliableRoundTripLatency = TimeSpan.FromSeconds(latencySeconds);
        }

        if (dat - lastSampleTime < TimeSpan.FromSeconds(2) || !playbackAudibleInMic)
        {
            return;
        }
        lastSampleTime = dat;

        // Appends while the lists hold fewer than 16 entries, then overwrites the oldest slot;
        // after slot 15 the next index is (15 + 1) % 16 = 0.
        int i = (lastSampleIndex + 1) % SampleCapacity;
        if (i > latencySamples.Count - 1)
        {
            latencySamples.Add(latencySeconds);
            reliabilitySamples.Add(reliability);
        }
        else
        {
            latencySamples[i] = latencySeconds;
            reliabilitySamples[i] = reliability;
        }
        lastSampleIndex = i;

        if (latencySamples.Count >= 3)
        {
            // From three samples on, the median of the ring replaces the measured value, which
            // damps single outliers.
            measuredRoundTripLatency = TimeSpan.FromSeconds(GetMedian(latencySamples));
        }

        if (!estimatePending)
        {
            return;
        }

        // Needs a full ring of 16 samples. The latency median seeds reliableRoundTripLatency only
        // when no reliable reading has set it.
        if (latencySamples.Count >= SampleCapacity)
        {
            float numberOfFrames = GetMedian(latencySamples);
            float codec = GetMedian(reliabilitySamples);
            OnEstimateReady(numberOfFrames, codec);

            if (reliableRoundTripLatency == null)
            {
                reliableRoundTripLatency = TimeSpan.FromSeconds(numberOfFrames);
            }

            estimatePending = false;
        }
    }

    /// <summary>
    /// Empties the ring and re-arms the one-shot estimate; timing state and cached latencies are
    /// left as they are.
    /// </summary>
    public static void ResetSamples()
    {
        latencySamples.Clear();
        reliabilitySamples.Clear();
        lastSampleIndex = -1;

        SetEstimatePending(true);
    }

    /// <summary>
    /// Copies into the shared sortBuffer and bubble-sorts ascending, so the list must hold at most
    /// 16 values, which the ring keeps to. Even counts average the two middle values: sorted 0.1,
    /// 0.2, 0.3, 0.4 gives middle (4 - 1) / 2 = 1 and 0.5 * (0.2 + 0.3) = 0.25. Null or empty input
    /// gives 0.
    /// </summary>
    private static float GetMedian(List<float> values)
    {
        if (values == null || values.Count == 0)
        {
            return 0.0F;
        }

        for (int i = 0; i < values.Count; ++i)
        {
            sortBuffer[i] = values[i];
        }

        bool swapped = true;

        while (swapped)
        {
            swapped = false;
            for (int i = 1; i < values.Count; ++i)
            {
                if (sortBuffer[i - 1] > sortBuffer[i])
                {
                    float temp = sortBuffer[i - 1];
                    sortBuffer[i - 1] = sortBuffer[i];
                    sortBuffer[i] = temp;
                    swapped = true;
                }
            }
        }

        int middle = (values.Count - 1) / 2;
        if (values.Count % 2 == 0)
        {
            return 0.5F * (sortBuffer[middle] + sortBuffer[middle + 1]);
        }

        return sortBuffer[middle];
    }

    private static void OnEstimateReady(float latencyEstimate, float latencyReliability)
    {
    }

    /// <summary>
    /// These entries, serialized, form the cache key for server latency, so a change in any value
    /// alters the key and leads to a new request.
    /// </summary>
    public static void AddDiagnostics(IDictionary<string, object> data)
    {
        AddSystemInfo(data);
        AddPortInfo(data);
    }

    public static void AddSystemInfo(IDictionary<string, object> data)
    {
        data["deviceModel"] = SystemInfo.deviceModel;
        data["operatingSystem"] = SystemInfo.operatingSystem;
        data["unityVersion"] = Application.unityVersion;

        int bufferLength;
        int numBuffers;
        AudioSettings.GetDSPBufferSize(out bufferLength, out numBuffers);
        data["outputSampleRate"] = AudioSettings.outputSampleRate;
        data["DSPBufferLength"] = bufferLength;
        data["DSPNumBuffers"] = numBuffers;

        // Microphone entries are added only when a feeder exists, so whether they are present also
        // changes the key.
        Drasaren.Microphone.MicSignalFeeder microphoneFeeder = LanleTor.ExerciseAudioHost.GetMicSignalFeeder();
        if (microphoneFeeder != null)
        {
            data["recordingDeviceName"] = microphoneFeeder.GetDeviceName();
            data["micSampleRate"] = microphoneFeeder.GetSamplingRate();
            data["micBufferSize"] = microphoneFeeder.audioChunkSzSamples;
        }

        PlatformAudioManager audioPlatfom = SingletonBehaviour<PlatformAudioManager>.Instance;
        if (audioPlatfom != null)
        {
            data["osIOBufferDuration"] = audioPlatfom.IOBufferDuration;
        }

        // The as cast yields null both for non-Android managers and when no manager exists, and
        // these entries are then skipped.
        AndroidAudioManager andrPlatform = audioPlatfom as AndroidAudioManager;
        if (andrPlatform != null)
        {
            data["nativeSamplerate"] = andrPlatform.NativeOutputSamplerate;
            data["androidDeviceModel"] = andrPlatform.DeviceModel;
        }
    }

    private static void AddPortInfo(IDictionary<string, object> data)
    {
        PlatformAudioManager audioManager = SingletonBehaviour<PlatformAudioManager>.Instance;
        if (audioManager != null)
        {
            // Port enums are stored as int arrays so that MiniJSON writes them as numbers.
            data["inputs"] = audioManager.Inputs.Select(InputPortToInt).ToArray();
            data["outputs"] = audioManager.Outputs.Select(OutputPortToInt).ToArray();
        }

        iosAudioManager iosAudioManager = audioManager as iosAudioManager;
        if (iosAudioManager != null)
        {
            data["measurementMode"] = iosAudioManager.MeasurementModeEnabled;
            data["osInputLatency"] = iosAudioManager.InputLatency;
            data["osOutputLatency"] = iosAudioManager.OutputLatency;
            data["osRoundtripLatency"] = iosAudioManager.PlatformRoundTripLatency;
        }
    }

    private static void AddEstimate(IDictionary<string, object> data, float latencyEstimate, float latencyReliability)
    {
        data["latencyEstimate"] = latencyEstimate;
        data["latencyReliability"] = latencyReliability;
    }

    /// <summary>
    /// Triggers the same reset as an audio change event, passing a placeholder value for the
    /// generic parameter.
    /// </summary>
    public static void NotifyCriticalChange()
    {
        CriticalParameterChanged(0);
    }

    public static float InputLatencySeconds
    {
        get { return (float)InputLatency.TotalSeconds; }
    }

    /// <summary>
    /// The getter returns the effective input latency, not just the override. An override set here
    /// lasts until the next critical change clears it.
    /// </summary>
    public static float InputLatencySecondsDebugOverride
    {
        get
        {
            return InputLatencySeconds;
        }
        set
        {
            inputLatencyOverride = TimeSpan.FromSeconds(value);
        }
    }

    public static TimeSpan InputLatency
    {
        get
        {
            return inputLatencyOverride != null ? inputLatencyOverride.Value : GetDefaultInputLatency();
        }
    }

    public static float RoundTripLatencySeconds
    {
        get { return (float)RoundTripLatency.TotalSeconds; }
    }

    /// <summary>
    /// The measured value is used only while playback is audible in the mic. Otherwise, or when
    /// nothing has been measured, the default chain applies.
    /// </summary>
    public static TimeSpan RoundTripLatency
    {
        get
        {
            return playbackAudibleInMic ? (measuredRoundTripLatency != null ? measuredRoundTripLatency.Value : DefaultRoundTripLatency) : DefaultRoundTripLatency;
        }
    }

    public static float RoundTripLatencySecondsIgnoringIfPlaybackIsAudibleInMic
    {
        get { return (float)RoundTripLatencyIgnoringIfPlaybackIsAudibleInMic.TotalSeconds; }
    }

    /// <summary>
    /// Like RoundTripLatency, but it uses a measured value even when the last reading reported
    /// playback as inaudible.
    /// </summary>
    public static TimeSpan RoundTripLatencyIgnoringIfPlaybackIsAudibleInMic
    {
        get
        {
            return measuredRoundTripLatency != null ? measuredRoundTripLatency.Value : DefaultRoundTripLatency;
        }
    }

    /// <summary>
    /// Setting this makes the override the first choice in DefaultRoundTripLatency. A critical
    /// change replaces it with the iOS computation or null.
    /// </summary>
    public static float DefaultRoundTripLatencySecondsDebugOverride
    {
        get { return (float)DefaultRoundTripLatency.TotalSeconds; }
        set
        {
            roundTripLatencyOverride = TimeSpan.FromSeconds(value);
        }
    }

    public static TimeSpan DefaultRoundTripLatency
    {
        get
        {
            // Priority: override, then server value, then last reliable measurement, then the
            // device-table estimate.
            TimeSpan? latency = roundTripLatencyOverride != null ? roundTripLatencyOverride :
                                          (serverRoundTripLatency != null ? serverRoundTripLatency :
                                          (reliableRoundTripLatency != null ? reliableRoundTripLatency : heuristicRoundTripLatency));
            // Fills the table estimate lazily. It stays null when no microphone feeder exists; the
            // fixed 150 ms is then returned and the table is tried again on the next read.
            if (latency == null)
            {
                EstimateDefaultRoundTripLatency();
                latency = heuristicRoundTripLatency;
            }

            return latency != null ? latency.Value : FallbackRoundTripLatency;
        }
    }

    private static TimeSpan GetDefaultInputLatency()
    {
        return DefaultInputLatency;
    }

    /// <summary>
    /// Applies only to the iOS audio manager with a nonzero platform round-trip latency; otherwise
    /// it returns null. The result is the DSP queue length in seconds plus the platform latency
    /// plus a 5 ms margin. For example, 1024 samples × 4 buffers at 48000 Hz is about 0.0853 s, so
    /// a platform value of 0.02 s gives about 0.1103 s. It also writes measuredRoundTripLatency.
    /// </summary>
    private static TimeSpan? ComputeIosRoundTripLatency()
    {
        iosAudioManager iosAudioManager = SingletonBehaviour<PlatformAudioManager>.Instance as iosAudioManager;
        if (iosAudioManager == null)
        {
            return null;
        }

        int numberOfBuffers;
        int bufferLength;
        AudioSettings.GetDSPBufferSize(out bufferLength, out numberOfBuffers);
        TimeSpan audioQueueSize = TimeSpan.FromSeconds((double)(bufferLength * numberOfBuffers) /
                                                        (double)AudioSettingsHelper.GetOutputSampleRate());
        double platformRoundTripLatency = iosAudioManager.PlatformRoundTripLatency;
        if (platformRoundTripLatency == 0)
        {
            return null;
        }

        measuredRoundTripLatency = audioQueueSize + TimeSpan.FromSeconds(platformRoundTripLatency) +
                                  IosLatencyMargin;

        return measuredRoundTripLatency.Value;
    }

    /// <summary>
    /// Routes each change event to CriticalParameterChanged, whose generic parameter adapts to each
    /// event's argument type. It then computes the iOS override once, so the override is in place
    /// before any change fires.
    /// </summary>
    public static void SubscribeToAudioEvents(PlatformAudioManager audioManager)
    {
        if (audioManager != null)
        {
            audioManager.InputsChanged += CriticalParameterChanged;
            audioManager.OutputsChanged += CriticalParameterChanged;
            audioManager.IOBufferDurationChanged += CriticalParameterChanged;
        }

        AndroidAudioManager andrPlatform = audioManager as AndroidAudioManager;
        if (andrPlatform != null)
        {
            andrPlatform.NativeOutputSamplerateChanged += CriticalParameterChanged;
        }

        iosAudioManager iosPlatform = audioManager as iosAudioManager;
        if (iosPlatform != null)
        {
            iosPlatform.MeasurementModeChanged += CriticalParameterChanged;
            iosPlatform.PlatformRoundTripLatencyChanged += CriticalParameterChanged;
        }

        roundTripLatencyOverride = ComputeIosRoundTripLatency();
    }

    /// <summary>
    /// Discards samples and every cached latency except reliableRoundTripLatency, which survives,
    /// then recomputes the override; on non-iOS platforms that sets it to null.
    /// </summary>
    private static void CriticalParameterChanged<T>(T value)
    {
        ResetSamples();
        inputLatencyOverride = null;
        heuristicRoundTripLatency = null;
        serverRoundTripLatency = null;
        measuredRoundTripLatency = null;

        roundTripLatencyOverride = ComputeIosRoundTripLatency();
    }

    public static string SerializeDiagnostics()
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        AddDiagnostics(dictionary);

        return ToJson(dictionary);
    }

    private static string ToJson(IDictionary<string, object> data)
    {
        return MiniJSON.Json.Serialize(data);
    }

    /// <summary>
    /// The JSON of the current diagnostics is the cache key. An absent key schedules one delayed
    /// send. A key mapped to null means a request is in flight, so nothing happens. A cached value
    /// is applied at once.
    /// </summary>
    public static void RequestServerLatency()
    {
        diagnostics = new Dictionary<string, object>();
        AddDiagnostics(diagnostics);
        diagnosticsKey = ToJson(diagnostics);

        TimeSpan? cachedLatency;
        if (!serverLatencies.TryGetValue(diagnosticsKey, out cachedLatency))
        {
            if (!isRequestPending)
            {
                isRequestPending = true;
                // isRequestPending allows only one scheduled send at a time. The send reads
                // diagnosticsKey and diagnostics when it runs, so a newer call within the 0.1 s
                // delay replaces what gets sent.
                SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(SendDiagnosticsDelayed());
            }

            return;
        }

        if (cachedLatency != null)
        {
            serverRoundTripLatency = cachedLatency;
        }
    }

    private static IEnumerator SendDiagnosticsDelayed()
    {
        yield return new WaitForSeconds(0.1f);
        isRequestPending = false;
        SendDiagnostics();
    }

    private static void SendDiagnostics()
    {
        // Marks the key as requested before sending, so later calls with the same key do not send
        // again even if no reply arrives.
        serverLatencies[diagnosticsKey] = null;
        SingletonBehaviour<LatencyUpdater>.GetInstance().Send(diagnosticsKey, diagnostics);
    }

    public static void ApplyServerLatency(Dictionary<string, object> response, string key)
    {
        if (response == null)
        {
            return;
        }

        if (response.ContainsKey("dsp"))
        {
            Dictionary<string, object> dictionary = response["dsp"] as Dictionary<string, object>;
            if (dictionary == null)
            {
                return;
            }

            if (dictionary.ContainsKey("latency") && dictionary.ContainsKey("reliability"))
            {
                float num = (float)Convert.ToDouble(dictionary["latency"]);
                float num2 = (float)Convert.ToDouble(dictionary["reliability"]);
                if (num > 0.0)
                {
                    if (reliableRoundTripLatency == null || num2 > 0.0)
                    {
                        Debug.Log("Applying playback to mic delay default from server");
                        TimeSpan timeSpan = TimeSpan.FromSeconds(num);
                        serverLatencies[key] = timeSpan;
                        if (key == diagnosticsKey)
                        {
                            serverRoundTripLatency = timeSpan;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks a fixed delay from nested checks on output sample rate, capture sample rate, model and
    /// operating-system prefixes, and recording device substrings, and defaults to 0.15 s when no
    /// branch matches. Without a microphone feeder it returns early and leaves the estimate null.
    /// Example: output 48000 Hz, an operating system string starting with Mac and capture 24000 Hz
    /// give 0.09 s, while output 96000 Hz keeps 0.15 s.
    /// </summary>
    private static void EstimateDefaultRoundTripLatency()
    {
        int outputSampleRate = AudioSettings.outputSampleRate;
        string deviceModel = SystemInfo.deviceModel;
        string operatingSystem = SystemInfo.operatingSystem;
        Drasaren.Microphone.MicSignalFeeder micSignalFeeder = LanleTor.ExerciseAudioHost.GetMicSignalFeeder ();
        if (micSignalFeeder == null)
        {
            return;
        }

        int captureSampleRate = micSignalFeeder.GetSamplingRate ();
        string recordingDeviceName = micSignalFeeder.GetDeviceName ();

        float num = 0.15f;
        // The 24000 Hz output check comes first, so capture rate and device are not consulted at
        // that rate.
        if (outputSampleRate == 24000)
        {
            num = 0.27f;
        }
        else if (outputSampleRate == 44100 && captureSampleRate == 22050)
        {
            // Model prefixes are tested before the operating-system prefix, so a matching model
            // wins.
            if (deviceModel.StartsWith("MacBookPro") ||
                deviceModel.StartsWith("MacBookAir") ||
                deviceModel.StartsWith("MacMini"))
            {
                num = 0.095f;
            }
            else if (deviceModel.StartsWith("MacBook") ||
                     deviceModel.StartsWith("iMac"))
            {
                num = 0.1f;
            }
            else if (operatingSystem.StartsWith("Mac"))
            {
                num = 0.1f;
            }
            else if (operatingSystem.StartsWith("Win"))
            {
                num = 0.16f;
            }
            else
            {
                num = 0.16f;
            }
        }
        else if (outputSampleRate == 44100 && captureSampleRate == 44100)
        {
            if (operatingSystem.StartsWith("Mac"))
            {
                num = 0.075f;
            }
            else if (operatingSystem.StartsWith("Win"))
            {
                num = 0.16f;
            }
            else
            {
                num = 0.16f;
            }
        }
        else if (outputSampleRate == 48000)
        {
            if (operatingSystem.StartsWith("Mac"))
            {
                if (captureSampleRate == 24000)
                {
                    num = 0.09f;
                }
                else
                {
                    num = 0.08f;
                }
            }
            else if (operatingSystem.StartsWith("Win"))
            {
                // Name groups are tested in order, and the first group with a matching substring
                // wins. Contains is case-sensitive, so each listed casing matches only itself. A
                // null device name fails every ?.Contains(...) == true test and ends at 0.15 s.
                if (recordingDeviceName?.Contains("IDT") == true ||
                    recordingDeviceName?.Contains("SoundMAX") == true ||
                    recordingDeviceName?.Contains("Creative") == true ||
                    recordingDeviceName?.Contains("Scarlett") == true ||
                    recordingDeviceName?.Contains("Live!") == true)
                {
                    num = 0.16f;
                }
                else if (recordingDeviceName?.Contains("Realtek") == true ||
                         recordingDeviceName?.Contains("Conexant") == true ||
                         recordingDeviceName?.Contains("Logitech") == true ||
                         recordingDeviceName?.Contains("Microsoft LifeCam") == true ||
                         recordingDeviceName?.Contains("C-Media") == true ||
                         recordingDeviceName?.Contains("Rocksmith") == true ||
                         recordingDeviceName?.Contains("Plantronics") == true ||
                         recordingDeviceName?.Contains("SigmaTel") == true ||
                         recordingDeviceName?.Contains("SoundBla") == true ||
                         recordingDeviceName?.Contains("Sound Bla") == true ||
                         recordingDeviceName?.Contains("SB ") == true ||
                         recordingDeviceName?.Contains("M-Audio") == true)
                {
                    num = 0.155f;
                }
                else if (recordingDeviceName?.Contains("VIA ") == true ||
                         recordingDeviceName?.Contains("Cirrus Logic") == true ||
                         recordingDeviceName?.Contains("Turtle Beach") == true)
                {
                    num = 0.15f;
                }
                else if (recordingDeviceName?.Contains("Headset") == true ||
                         recordingDeviceName?.Contains("FREETALK") == true ||
                         recordingDeviceName?.Contains("Handsfree") == true ||
                         recordingDeviceName?.Contains("Headphone") == true ||
                         recordingDeviceName?.Contains("Kuulokkeet") == true ||
                         recordingDeviceName?.Contains("AirPhones") == true ||
                         recordingDeviceName?.Contains("AirPhones") == true ||
                         recordingDeviceName?.Contains("LifeChat") == true ||
                         recordingDeviceName?.Contains("camera") == true ||
                         recordingDeviceName?.Contains("CamSuite") == true ||
                         recordingDeviceName?.Contains("Camera") == true ||
                         recordingDeviceName?.Contains("FaceCam") == true ||
                         recordingDeviceName?.Contains("LifeCam") == true ||
                         recordingDeviceName?.Contains("ManyCam") == true ||
                         recordingDeviceName?.Contains("Webcam") == true ||
                         recordingDeviceName?.Contains("webcam") == true ||
                         recordingDeviceName?.Contains("webCAM") == true ||
                         recordingDeviceName?.Contains("QuickCam") == true ||
                         recordingDeviceName?.Contains("SplitCam") == true)
                {
                    num = 0.165f;
                }
                else
                {
                    num = 0.15f;
                }
            }
            else
            {
                num = 0.16f;
            }
        }

        heuristicRoundTripLatency = TimeSpan.FromSeconds(num);
        Debug.Log("Set defaultPlaybackToMicDelaySec to " + num);
    }

    /// <summary>
    /// Casts the port enum to its underlying int for the diagnostics arrays.
    /// </summary>
    private static int InputPortToInt(PlatformAudioManager.InputPortType port)
    {
        return ((int)port);
    }

    private static int OutputPortToInt(PlatformAudioManager.OutputPortType port)
    {
        return ((int)port);
    }
}
