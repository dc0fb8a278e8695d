/// <summary>
/// Plays MIDI notes from instrument samples; returns the voice that plays the note.
/// </summary>
public interface IMidiNotePlayer
{
    int PlayMidiNote(float midiNote, float delay, float duration, float volume);
}
