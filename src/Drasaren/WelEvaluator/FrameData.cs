/*
 * Holds the analysis values of one audio frame in a value type whose arrays are sized once by the
 * constructor and then reused. ResetValues restores the scalar fields, and ClearArrays zeroes the
 * arrays without reallocating them. Copying a FrameData copies only the array references, so the
 * copies share their array contents.
 */
namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Analysis results of a single audio frame.
    /// </summary>
    public struct FrameData
    {
        public float timeStamp;
        public float[] noteSals;
        public float[] sals;
        public float[] diffSals;
        public float[] nDiffSals;
        public float meanSal;
        public float maxSal;
        public int maxSalId;
        public float maxDiffSal;
        public float[] chordStringSals;
        public float[][] chordStringNegSals;
        public float[] chordPunches;
        public string[] chordPointsChips;
        public float rmsMicTotal;
        public float rmsMicMinusCrosstalk;
        public float[] criticalBandCompressedLevelsAfterCrosstalk;
        public float loudness;
        public float onsetStrength;

        /// <summary>
        /// chordStringSals is one flat array of stringCount * chordCount entries (6 strings and 4
        /// chords give 24), and each of the negSalCount arrays in chordStringNegSals has the same
        /// size. noteSals and nDiffSals both get noteCount entries; sals and diffSals both get
        /// salCount.
        /// </summary>
        public FrameData(int stringCount, int noteCount, int chordCount, int negSalCount, int salCount, int bandCount)
        {
            timeStamp = -1f;
            meanSal = 0f;
            maxSal = 0f;
            maxSalId = 0;
            maxDiffSal = 0f;
            rmsMicTotal = 0f;
            rmsMicMinusCrosstalk = 0f;
            loudness = 0f;
            onsetStrength = 0f;
            noteSals = new float[noteCount];
            nDiffSals = new float[noteCount];
            sals = new float[salCount];
            diffSals = new float[salCount];
            chordStringSals = new float[stringCount * chordCount];
            chordStringNegSals = new float[negSalCount][];
            for (int i = 0; i < negSalCount; i++)
            {
                chordStringNegSals[i] = new float[stringCount * chordCount];
            }
            chordPunches = new float[chordCount];
            chordPointsChips = new string[chordCount];
            criticalBandCompressedLevelsAfterCrosstalk = new float[bandCount];
        }

        /// <summary>
        /// Touches only the scalar fields; array contents stay until ClearArrays runs. Because this
        /// is a struct method, it changes only the instance it is called on, so calling it on a
        /// copy leaves the stored value unchanged.
        /// </summary>
        public void ResetValues()
        {
            timeStamp = -1f;
            meanSal = 0f;
            maxSal = 0f;
            maxSalId = 0;
            maxDiffSal = 0f;
            rmsMicTotal = 0f;
            rmsMicMinusCrosstalk = 0f;
            loudness = 0f;
            onsetStrength = 0f;
        }

        /// <summary>
        /// Each loop relies on the paired arrays having the lengths the constructor gave them; a
        /// default FrameData has null arrays. chordPointsChips entries become empty strings rather
        /// than null.
        /// </summary>
        public void ClearArrays()
        {
            for (int i = 0; i < noteSals.Length; i++)
            {
                noteSals[i] = 0f;
                nDiffSals[i] = 0f;
            }
            for (int i = 0; i < sals.Length; i++)
            {
                sals[i] = 0f;
                diffSals[i] = 0f;
            }
            for (int i = 0; i < chordStringSals.Length; i++)
            {
                chordStringSals[i] = 0f;
                for (int n = 0; n < chordStringNegSals.Length; n++)
                {
                    chordStringNegSals[n][i] = 0f;
                }
            }
            for (int i = 0; i < chordPunches.Length; i++)
            {
                chordPunches[i] = 0f;
                chordPointsChips[i] = string.Empty;
            }
            for (int i = 0; i < criticalBandCompressedLevelsAfterCrosstalk.Length; i++)
            {
                criticalBandCompressedLevelsAfterCrosstalk[i] = 0f;
            }
        }
    }
}
