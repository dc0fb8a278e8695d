/*
 * Connects a Java-side audio manager object to the PlatformAudioManager base and turns its string
 * reports into typed state. Start builds the Java object from the current Unity activity and this
 * GameObject's name. The first Update then asks it to begin reporting changes. The callback
 * methods below each take a single string, which is the form of messages sent to a GameObject by
 * name. They convert those strings into port lists, sample rate, buffer duration, device model and
 * volume. The results go through the base-class helpers ListPossiblyChanged and SetProperty
 * together with the matching change events.
 */
using Drasaren.Microphone;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class AndroidAudioManager : PlatformAudioManager
{
    public event Action<int> NativeOutputSamplerateChanged;

    public int NativeOutputSamplerate { get; private set; }

    public string DeviceModel { get; private set; }

    private AndroidJavaObject _handle;
    /// <summary>
    /// Set to true before the Java call, so StartReceivingChanges is attempted at most once even if
    /// that call throws.
    /// </summary>
    private bool initialized = false;

    internal override void Start()
    {
        base.Start();

        // The UnityPlayer class and activity references are disposed once the constructor returns;
        // only _handle is kept, and OnDestroy releases it.
        using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
            _handle = new AndroidJavaObject(
                "com.privaren.privarendsp.AndroidAudioManager",
                activity, gameObject.name);
    }

    internal override void OnDestroy()
    {
        base.OnDestroy();
        if (_handle != null)
        {
            _handle.Dispose();
            _handle = null;
        }
    }

    void Update()
    {
        if (!initialized)
        {
            initialized = true; // do it only once
            _handle.Call("StartReceivingChanges");
        }
    }

    void AndroidOutputPossiblyChanged(string output_str)
    {
        // Any string not matched below leaves the defaults of built-in speaker and built-in mic,
        // so an unknown route is reported as the speaker.
        InputPortType input = PlatformAudioManager.InputPortType.BuiltInMic;

        OutputPortType output = OutputPortType.BuiltInSpeaker;
        switch (output_str) {
        case "BluetoothA2dp": // bt speakers etc
            output = OutputPortType.BluetoothA2DP;
            break;
        case "WiredHeadset": // headphones without mic
            output = OutputPortType.Headphones;
            break;
        case "WiredHeadsetWithMic": // headphones with mic
            output = OutputPortType.Headphones;
            input = PlatformAudioManager.InputPortType.HeadsetMic;
            break;
        case "HDMI":
            output = OutputPortType.HDMI;
            break;
        }

        // special case -- headphone plugged/unplugged while we were playing audio
        Func<OutputPortType, bool> isSpeakerError = (t) => { return Outputs.Contains(t) && output != t; };
        // Raises the unplug event when the previous Outputs held Headphones or HDMI and the new
        // route differs, e.g. Outputs {Headphones} followed by "BluetoothA2dp".
        if (isSpeakerError(OutputPortType.Headphones) || isSpeakerError(OutputPortType.HDMI))
        {
            RaiseDeviceUnplugged();
        }

        // Each report carries exactly one output and one input, so both are wrapped in one-element
        // lists before going to the base helper.
        ListPossiblyChanged(
            new List<OutputPortType>() { output }, Outputs,
            (v) => Outputs = v, RaiseOutputsChanged);

        ListPossiblyChanged(
            new List<InputPortType>() { input }, Inputs,
            (v) => Inputs = v, RaiseInputsChanged);
    }

    /// <summary>
    /// X,Y , eg. "48000,256"
    /// </summary>
    /// <param name="arg_string"></param>
    void SetAndroidAudioParameters(string arg_string)
    {
        // Example "48000,256" gives a sample rate of 48000 and a buffer duration of 256/48000 ≈
        // 0.00533 s. Any parse error or missing field is swallowed, and if only the second field
        // fails, the sample-rate update has already happened.
        try {
            string[] parameters = arg_string.Split(',');
            
            SetProperty(int.Parse(parameters[0]),
                NativeOutputSamplerate,
                (v) => NativeOutputSamplerate = v, NativeOutputSamplerateChanged);
            
            // Divides by the property as it stands after the SetProperty call above, using the
            // current culture for parsing. With a rate of 0, this double division gives Infinity
            // instead of throwing.
            double ioBufferDuration = double.Parse(parameters[1]) / NativeOutputSamplerate;
            SetProperty(ioBufferDuration, IOBufferDuration,
                (v) => IOBufferDuration = v, RaiseIOBufferDurationChanged);
        }
        catch (Exception) {
        }
    }

    void StoreDeviceId(string deviceModel)
    {
        DeviceModel = deviceModel;
    }

    void OutputVolumeHasChanged(string value)
    {
        // This function may get called several thousand times, and it generates a lot
        // of spam in the native code, so it generates a lot of GC and overall lag.
        // Do not print from here to Console.

        try {
            // Invariant culture makes "0.5" parse the same under every device locale; an
            // unparsable value leaves OutputVolume unchanged.
            double val = Double.Parse(value, CultureInfo.InvariantCulture);
            SetProperty(val, OutputVolume, (v) => OutputVolume = v, RaiseOutputVolumeChanged);
        }
        catch (Exception) {
        }
    }
}
