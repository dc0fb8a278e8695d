/*
 * Holds a flat list of loaded Guitar Pro beats that callers fill with AddBeats and reset with
 * ClearBeats. It also offers static helpers that find the note on a given string of a beat and
 * test a note's legato effects. Those helpers treat a null beat, a null note or null Effects as no
 * note or no effect instead of throwing.
 */
using PhoneGuitarTab.Tablature.GuitarPro;
using System.Collections.Generic;
using UnityEngine;

public class BeatStore
{

  public List<GuitarProBeat> LoadedGuitarProBeats { get; private set; }

  public BeatStore()
  {
    LoadedGuitarProBeats = new List<PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat>();
  }

  public void ClearBeats()
  {
    LoadedGuitarProBeats.Clear();
  }

  public void AddBeats(List<PhoneGuitarTab.Tablature.GuitarPro.GuitarProBeat> beats)
  {
    // Appends in the given order without removing duplicates; earlier beats stay until ClearBeats.
    LoadedGuitarProBeats.AddRange(beats);
  }

  public static GuitarProNote2 FindNoteOnString(GuitarProBeat beat, int stringIndex)
  {
    if (beat == null)
    {
      return null;
    }

    int c = beat.Notes.Length;
    for (int i = 0; i < c; ++i)
    {
      // Returns the first note found on that string; a beat with no note there gives null.
      if (beat.Notes[i].StringIndex == stringIndex)
      {
        return beat.Notes[i];
      }
    }

    return null;
  }

  public static bool IsLegatoSlide(GuitarProNote2 note)
  {
    if (note == null)
    {
      return false;
    }

    if (note.Effects == null)
    {
      return false;
    }

    Slide s = note.Effects.Slide;

    return s == Slide.LegatoSlide;
  }

  public static bool IsHammerOnPullOff(GuitarProNote2 note)
  {
    if (note == null)
    {
      return false;
    }

    if (note.Effects == null)
    {
      return false;
    }

    return note.Effects.HammerOnPullOff;
  }

  /// <summary>
  /// Tells whether this note is a hammer-on/pull-off or a legato slide.
  /// </summary>
  public static bool IsHammerOrLegato(GuitarProNote2 note)
  {
    if (note == null)
    {
      return false;
    }

    if (note.Effects == null)
    {
      return false;
    }

    return note.Effects.HammerOnPullOff || note.Effects.Slide == Slide.LegatoSlide;
  }

}
