/// <summary>
/// Static helpers over comparable lists and signed-byte lists. They count entries above a
/// threshold, find the smallest non-negative byte, compare two lists pair by pair, pack bytes into
/// a long, and add per-string offsets to frets while keeping unplayed strings marked. Each method
/// stands alone and shares no state.
/// </summary>
public class ArrayHelpers {
    public static int CountEntriesGreaterThan<T>(T value, System.Collections.Generic.IList<T> list) where T : System.IComparable {
        int result = 0;
        for (int count = list.Count, i = 0; i != count; i++) {
            // The comparison is strict, so entries equal to value are not counted.
            if (list[i].CompareTo(value) > 0) {
                result++;
            }
        }
        return result;
    }
    public static sbyte GetMinNonNegative(System.Collections.Generic.IList<sbyte> values) {
        int count = values.Count;
        sbyte min = 127;
        bool found = false;
        for (int i = 0; i != count; i++) {
            sbyte value = values[i];
            // Negative entries are skipped, and -1 is returned when no non-negative entry is
            // recorded.
            if (value < 0) {
                continue;
            }
            if (value < min) {
                min = value;
                found = true;
            }
        }
        if (found) {
            return min;
        }
        return -1;
    }
    public static bool AreArrayElementsEqual<T>(System.Collections.Generic.IList<T> first, System.Collections.Generic.IList<T> second) where T : System.IComparable {
        if (first.Count != second.Count) {
            return false;
        }
        for (int count = first.Count, i = 0; i < count; i++) {
            // Lengths must match first; equality here is CompareTo returning 0, not Equals.
            if (first[i].CompareTo(second[i]) != 0) {
                return false;
            }
        }
        return true;
    }
    public static long PackBytesToLong(System.Collections.Generic.IList<sbyte> values) {
        long result = 0L;
        for (int count = values.Count, i = 0; i < count; i++) {
            result <<= 8;
            // Each value shifts the earlier ones up eight bits, so the first entry lands in the
            // highest byte used, and only the last eight entries survive. The byte cast keeps a
            // negative sbyte from filling the upper bits: {1, -1} gives 0x01FF = 511.
            result |= (byte)values[i];
        }
        return result;
    }
    public static void ApplyFretOffsets(sbyte[] frets, sbyte[] offsets, int[] result) {
        for (int count = frets.Length, i = 0; i < count; i++) {
            // A negative fret stays -1 (unplayed) instead of being offset; offsets and result must
            // hold at least frets.Length entries.
            if (frets[i] < 0) {
                result[i] = -1;
            } else {
                result[i] = frets[i] + offsets[i];
            }
        }
    }
}
