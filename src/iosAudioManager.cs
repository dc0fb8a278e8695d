/*
 * Keeps the iOS audio session state mirrored in PlatformAudioManager up to date from serialized
 * string reports, and adds measurement mode and input and output latency, each with its own change
 * event. Each handler parses its string, compares the result with the stored value and raises the
 * matching event only on a change. The latency handler also raises PlatformRoundTripLatencyChanged
 * when any of its three values changes. AudioSessionManagerInit takes a GameObject name and
 * returns a handle, which the other two native functions take.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

public class iosAudioManager : PlatformAudioManager
{
    public event Action<bool> MeasurementModeChanged;
    public event Action<double> InputLatencyChanged;
    public event Action<double> OutputLatencyChanged;
    public event Action<double> PlatformRoundTripLatencyChanged;

    static Dictionary<string, int> stringtoOutputPort;
    static Func<string, double> deserializeAsInvariantDouble;

    public bool MeasurementModeEnabled { get; private set; }
    public double InputLatency { get; private set; }
    public double OutputLatency { get; private set; }
    /// <summary>
    /// Counts the IO buffer duration twice and adds both latencies: with 0.005, 0.01 and 0.02 s the
    /// result is 0.04 s.
    /// </summary>
    public double PlatformRoundTripLatency
    {
        get
        {
            return (2 * IOBufferDuration + InputLatency + OutputLatency);
        }
    }

    /// <summary>
    /// Returns false and leaves MeasurementModeEnabled unchanged.
    /// </summary>
    public bool SetMeasurementMode(bool setMeasurementModeEnabled)
    {
		return false;
    }

    void OnGUI_()
    {
    	GUILayout.Box("iOS platform round trip latency: " + PlatformRoundTripLatency);
    }

    void RouteChanged(string description)
    {
        // Only "OldDeviceUnavailable" raises DeviceUnplugged; any other description is ignored.
        switch (description)
        {
        case "OldDeviceUnavailable":
            RaiseDeviceUnplugged();
            break;
        }
    }

    void OutputsPossiblyChanged(string serializedOutputs)
    {
        ListPossiblyChanged<OutputPortType>(
            serializedOutputs,
            Outputs,
            outputs => Outputs = outputs,
            RaiseOutputsChanged);
    }

    void InputsPossiblyChanged(string serializedInputs)
    {
        ListPossiblyChanged<InputPortType>(
            serializedInputs,
            Inputs,
            inputs => Inputs = inputs,
            RaiseInputsChanged);
    }

    void MeasurementModePossiblyChanged(string measurementModeStatus)
    {
        // Only the exact string "1" means enabled; anything else, including null, means disabled.
        var measurementModeNowEnabled = (measurementModeStatus == "1");
        if (measurementModeNowEnabled != MeasurementModeEnabled)
        {
            MeasurementModeEnabled = measurementModeNowEnabled;
            RaiseEvent(MeasurementModeChanged, measurementModeNowEnabled);
        }
    }

    void LatenciesPossiblyChanged(string serializedLatencies)
    {
        // Expects three invariant-culture numbers in the order IO buffer duration, input latency,
        // output latency, e.g. "0.005,0.01,0.02". A piece that is not a number makes double.Parse
        // throw before the count check runs.
        var latencies =
            (from component in serializedLatencies.Split(',')
             select double.Parse(component, System.Globalization.CultureInfo.InvariantCulture))
            .ToArray();

        if (latencies.Length != 3)
        {
            Debug.LogError("Invalid latencies string in iOSAudioManager");
            return;
        }

        // Because | does not short-circuit, every value is stored and announced in this call.
        var anyChanged =
            SetProperty(latencies[0], IOBufferDuration, y => IOBufferDuration = y, RaiseIOBufferDurationChanged)
            | SetProperty(latencies[1], InputLatency, v => InputLatency = v, InputLatencyChanged)
            | SetProperty(latencies[2], OutputLatency, v => OutputLatency = v, OutputLatencyChanged);

        if (anyChanged)
        {
            RaiseEvent(PlatformRoundTripLatencyChanged, PlatformRoundTripLatency);
        }
    }

    void OutputVolumePossiblyChanged(string outputVolumeString)
    {
        // The invariant culture keeps '.' as the decimal separator whatever the device locale; the
        // event fires only when the parsed value differs exactly from OutputVolume.
        var outputVolume = double.Parse(outputVolumeString, System.Globalization.CultureInfo.InvariantCulture);
        SetProperty(outputVolume, OutputVolume, v => OutputVolume = v, RaiseOutputVolumeChanged);
    }

    [DllImport("__Internal")]
    static extern UIntPtr AudioSessionManagerInit(string gameObjectName);

    [DllImport("__Internal")]
    static extern bool AudioSessionManagerSetMeasurementMode(UIntPtr handle, bool setMeasurementModeEnabled);

    [DllImport("__Internal")]
    static extern void AudioSessionManagerDestroy(UIntPtr handle);
}
