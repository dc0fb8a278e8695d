using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Computes a 12-bin pitch chroma matrix from audio data.
    /// </summary>
    public class ChromaExtractor
    {
        private float sampleRate;
        private int windowSize;
        private float[] frameBuffer;
        private int minNote;
        private int maxNote;
        private SalienceAnalyzer analyzer;
        private float[] bandFrequencies;
        private float[] bandPowers;
        private int centerOffset;
        private float[] psfTemplate;
        private int binsPerNote = 7;

        /// <summary>
        /// Creates a new instance of the chroma extractor.
        /// </summary>
        /// <param name="sampleRate">sampling rate.</param>
        /// <param name="samplesPerWindow">number of samples in the analysis window.</param>
        /// <param name="minNote">lowest note to identify in the data.</param>
        /// <param name="maxNote">highest note to identify in the data.</param>    
        public ChromaExtractor(float sampleRate, int samplesPerWindow, int minNote = 28, int maxNote = 99)
        {
            // The defaults of 28 and 99 give 72 notes, and the fixed 12 bins fold them by pitch
            // class.
            this.sampleRate = sampleRate;
            this.windowSize = samplesPerWindow;
            this.minNote = minNote;
            this.maxNote = maxNote;
            this.frameBuffer = new float[this.windowSize];

            // Init Kernel
            int numNotes = this.maxNote - this.minNote + 1;
            this.bandPowers = new float[numNotes * this.binsPerNote];
            this.bandFrequencies = new float[numNotes * this.binsPerNote];
            // With 7 bins per note the center is index 3.
            this.centerOffset = (this.binsPerNote - 1) / 2; // center index of the PSF template.

            // The center of the band for A is 440 Hz
            for (int f = 0; f < numNotes * this.binsPerNote; f++)
            {
                // Band f is centered (f - 3)/7 semitones from minNote; for example f = 3 with
                // minNote 69 gives 440 Hz exactly.
                this.bandFrequencies[f] = 440.0f * UnityEngine.Mathf.Pow(2f, (this.minNote - 69f + (f - this.centerOffset) / (float)this.binsPerNote) / 12f);
            }

            this.analyzer = new SalienceAnalyzer(this.sampleRate, this.windowSize);
            this.analyzer.SetCrosstalkCancelFactor(0.0f);

            // PSF template, a squared Hanning template which takes into account the neighbouring bins.
            int psf_length = 2 * this.binsPerNote - 1;
            this.psfTemplate = new float[psf_length];
            for (int i = 0; i < psf_length; i++)
            {
                this.psfTemplate[i] = 0.5f * (1 - UnityEngine.Mathf.Cos(2 * UnityEngine.Mathf.PI * (float)(i + 1) / (psf_length + 1)));
                this.psfTemplate[i] *= this.psfTemplate[i];
            }

            // Pairs taps that lie one note apart, i and i + 7, so each pair sums to 1 and
            // overlapping notes share energy without double counting.
            for (int i = 0; i < this.binsPerNote - 1; i++)
            {
                float tmp = this.psfTemplate[i] + this.psfTemplate[i + this.binsPerNote];
                this.psfTemplate[i] /= tmp;
                this.psfTemplate[i + this.binsPerNote] /= tmp;
            }
        }

        /// <summary>
        /// Get the pitch chroma matrix of the data
        /// </summary>
        /// <param name="data">the data.</param>
        /// <param name="sampleRate">Sampling rate.</param>
        /// <param name="window">number of samples per window.</param>
        /// <param name="hop">step size in samples. this defines how far to slide the kernel before the next analysis.</param>
        /// <returns>A matrix of 2d bar heights.</returns>        
        public float[,] ComputeChroma(float[] data, float sampleRate, int window, int hop)
        {
            // Analyzer and frameBuffer are rebuilt when the rate or window changes.
            if (sampleRate != this.sampleRate || window != this.windowSize)
            {
                this.sampleRate = sampleRate;
                this.windowSize = window;
                this.frameBuffer = new float[this.windowSize];
                this.analyzer = new SalienceAnalyzer(this.sampleRate, this.windowSize);
                this.analyzer.SetCrosstalkCancelFactor(0.0f);
            }

            int numBars = 12;
            // Number of whole windows that fit; data shorter than the window gives no frames.
            int numFrames = UnityEngine.Mathf.Max(0, 1 +
                            UnityEngine.Mathf.FloorToInt((data.Length - this.windowSize) / (float)hop));
            float[,] bars = new float[numBars, numFrames];

            for (int frame = 0; frame < numFrames; frame++)
            {
                int start = frame * hop;
                for (int i = 0; i < this.windowSize; i++)
                {
                    this.frameBuffer[i] = data[start];
                    start++;
                }


                int min = -1;
                this.analyzer.Calculate(this.bandPowers, this.frameBuffer, this.windowSize, null, this.bandFrequencies, min, 0);

                // map the PSF template over the bins of each note
                for (int p = this.minNote; p <= this.maxNote; p++)
                {
                    // p % 12 puts MIDI C in bar 0.
                    int b = p % numBars;
                    int center = (p - this.minNote) * this.binsPerNote + this.centerOffset;
                    int s = center - (this.binsPerNote - 1);
                    int e = center + (this.binsPerNote - 1);
                    s = s < 0 ? 0 : s;
                    e = e >= this.bandPowers.Length ? this.bandPowers.Length - 1 : e;
                    // Starts the template index at the tap for bin s, so clamping at the low edge
                    // skips the taps that fall off it.
                    int j = this.binsPerNote - 1 - center + s;
                    for (int i = s; i <= e; i++)
                    {
                        bars[b, frame] += this.psfTemplate[j] * this.bandPowers[i];
                        j++;
                    }
                }
            }
            return bars;
        }
    }
}
