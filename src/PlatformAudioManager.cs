/*
 * Base component that tracks the current audio input and output ports, output volume and IO buffer
 * duration, and raises an event whenever a reported value differs from the stored one. Subclasses
 * pass reports through ListPossiblyChanged for port lists and SetProperty for scalars. Both store
 * the new value through a setter callback before invoking subscribers, so handlers already see the
 * updated property. Start registers the singleton and creates empty port lists, so an empty first
 * report raises nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlatformAudioManager : SingletonBehaviour<PlatformAudioManager>
{
    /// <summary>
    /// The values are explicit, and sorting in ListPossiblyChanged orders ports by these numbers.
    /// </summary>
    public enum InputPortType
    {
    Unknown = 0,
    LineIn = 1,
    BuiltInMic = 2,
    HeadsetMic = 3,
    BluetoothHFP = 4,
    USBAudio = 5,
    CarAudio = 6,
    }

    public enum OutputPortType
    {
    Unknown = 0,
    LineOut = 1,
    Headphones = 2,
    BluetoothA2DP = 3,
    BuiltInReceiver = 4,
    BuiltInSpeaker = 5,
    HDMI = 6,
    AirPlay = 7,
    BluetoothLE = 8,
    BluetoothHFP = 9,
    USBAudio = 10,
    CarAudio = 11,
    }

    public List<InputPortType> Inputs { get; protected set; }
    public List<OutputPortType> Outputs { get; protected set; }
    public double OutputVolume { get; protected set; }
    public double IOBufferDuration { get; protected set; }

    internal virtual void Start()
    {
        RegisterSingleton();

        Inputs = new List<InputPortType>();
        Outputs = new List<OutputPortType>();
    }

    internal virtual void OnDestroy()
    {
        UnregisterSingleton();
    }

    public event Action DeviceUnplugged;
    public event Action<List<OutputPortType>> OutputsChanged;
    public event Action<List<InputPortType>> InputsChanged;
    public event Action<double> OutputVolumeChanged;
    public event Action<double> IOBufferDurationChanged;

    protected void RaiseDeviceUnplugged() { RaiseEvent(DeviceUnplugged); }
    protected void RaiseOutputsChanged(List<OutputPortType> outputs) { RaiseEvent(OutputsChanged, outputs); }
    protected void RaiseInputsChanged(List<InputPortType> inputs) { RaiseEvent(InputsChanged, inputs); }
    protected void RaiseOutputVolumeChanged(double outputVolume) { RaiseEvent(OutputVolumeChanged, outputVolume); }
    protected void RaiseIOBufferDurationChanged(double ioBufferDuration) { RaiseEvent(IOBufferDurationChanged, ioBufferDuration); }

    protected void ListPossiblyChanged<TEnum>(
        string possibleNewListRepr,
        List<TEnum> potentiallyChangingList,
        Action<List<TEnum>> selectNewList,
        Action<List<TEnum>> eventSubscribers)
        where TEnum : struct, IConvertible
    {
        // Splits on commas and parses each non-empty piece with Enum.Parse, which throws on an
        // unknown name; an empty string yields an empty list. For example, "HeadsetMic,BuiltInMic"
        // gives [HeadsetMic, BuiltInMic] before sorting.
        var portStrings = possibleNewListRepr.Split(',');
        var portsList = new List<TEnum>();
        foreach (var portString in portStrings)
        {
            if (portString != String.Empty)
            {
                portsList.Add(
                    (TEnum) System.Enum.Parse(typeof(TEnum), portString));
            }
        }
        ListPossiblyChanged(portsList, potentiallyChangingList, selectNewList, eventSubscribers);
    }

    protected void ListPossiblyChanged<TEnum>(
        List<TEnum> possibleNewList,
        List<TEnum> potentiallyChangingList,
        Action<List<TEnum>> selectNewList,
        Action<List<TEnum>> eventSubscribers)
        where TEnum : struct
    {
        // Sorting by enum value makes the comparison independent of report order, because the
        // stored list is itself an earlier sorted result: "BuiltInMic,HeadsetMic" after
        // "HeadsetMic,BuiltInMic" raises nothing. Duplicates are kept and count as a change. A
        // null stored list, as before Start, always counts as changed.
        possibleNewList.Sort();
        if (potentiallyChangingList == null
            || !System.Linq.Enumerable.SequenceEqual(possibleNewList, potentiallyChangingList))
        {
            // The same list instance is stored and passed to subscribers, so a handler that
            // mutates it changes the stored list.
            selectNewList(possibleNewList);
            RaiseEvent(eventSubscribers, possibleNewList);
        }
    }

    protected bool SetProperty<T>(
        T possiblyNewValue,
        T existingValue,
        Action<T> selectNewValue,
        Action<T> eventSubscribers)
        where T : IEquatable<T>
    {
        // Equals on the new value decides; for doubles this is exact, so any nonzero difference
        // stores the value and raises the event. Returns true only when the value changed.
        if (!possiblyNewValue.Equals(existingValue))
        {
            selectNewValue(possiblyNewValue);
            RaiseEvent(eventSubscribers, possiblyNewValue);
            return true;
        }
        return false;
    }

    /// <summary>
    /// An event with no subscribers is null, hence the check; the parameter holds the delegate as
    /// it was when passed in.
    /// </summary>
    protected void RaiseEvent<TVal>(Action<TVal> eventSubscribers, TVal val)
    {
        if (eventSubscribers != null) { eventSubscribers(val); }
    }

    protected void RaiseEvent(Action eventSubscribers)
    {
        if (eventSubscribers != null) { eventSubscribers(); }
    }
}
