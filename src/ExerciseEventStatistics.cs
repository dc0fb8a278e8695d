/// <summary>
/// Counts how often each fret is used on each string across the current exercise song's notes, as a
/// map from string index to a map of fret number to count. The map is created in Start, so
/// UpdateFretboardHeatMap must not run before it. Each update clears the map and rebuilds it from
/// every note event.
/// </summary>
public class ExerciseEventStatistics : UnityEngine.MonoBehaviour {
    public System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>> eventFretsHeatMap;
    private void Start() {
        eventFretsHeatMap = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>>();
    }
    public void UpdateFretboardHeatMap(bool skipNamedChords = false) {
        ExerciseSong song = LanleTor.ExerciseAudioHost.GetExerciseSong();
        if (song == null) {
            return;
        }
        eventFretsHeatMap.Clear();
        for (int noteTotal = song.GetTotalNotes(), i = 0; i < noteTotal; i++) {
            sbyte[] frets = song.GetCurrentFrets(i);
            int noteCount = song.GetNoteCount(i);
            string noteText = song.GetNoteText(i);
            // With skipNamedChords, events holding more than one note and carrying text are left
            // out; single notes are always counted.
            if (noteCount > 1 && skipNamedChords && !string.IsNullOrEmpty(noteText)) {
                continue;
            }
            for (int stringIndex = 0; stringIndex < frets.Length; stringIndex++) {
                // Negative frets mark unplayed strings. Example: two events fretting string 0 at 3
                // give map[0][3] = 2.
                if (frets[stringIndex] < 0) {
                    continue;
                }
                if (!eventFretsHeatMap.ContainsKey(stringIndex)) {
                    eventFretsHeatMap[stringIndex] = new System.Collections.Generic.Dictionary<int, int>();
                }
                if (eventFretsHeatMap[stringIndex].ContainsKey((int)frets[stringIndex])) {
                    System.Collections.Generic.Dictionary<int, int> fretCounts = eventFretsHeatMap[stringIndex];
                    int fret = frets[stringIndex];
                    fretCounts[fret] = fretCounts[fret] + 1;
                } else {
                    eventFretsHeatMap[stringIndex][(int)frets[stringIndex]] = 1;
                }
            }
        }
    }
}
