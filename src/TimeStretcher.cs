/// <summary>
/// Drives a phase vocoder from incoming frames at a rate set by requested output. Each
/// RequestOutputSamples adds to a fractional budget, and each frame produces one hop of output per
/// full hop in the budget. The count of frames that produced nothing is passed along so the vocoder
/// can account for them. Only bins from firstBin to lastBin are processed.
/// </summary>
public class TimeStretcher : FrameProcessor
{
    private readonly PhaseVocoder phaseVocoder;
    int firstBin, lastBin;

    private double requestedOutputSamples;
    private int framesSkipped;

    public TimeStretcher(int frameSize, int hopSize, int phaseVocoderBufferSize)
        : base(frameSize)
    {
        phaseVocoder = new PhaseVocoder(frameSize, hopSize, phaseVocoderBufferSize);
        this.Reset();
    }

    public IReadableBuffer Output => phaseVocoder.Output;

    public void Reset()
    {
        firstBin = 0;
        // The default range runs up to the Nyquist bin. Reset brings it back, so callers must
        // reapply any narrower range.
        lastBin = frameSize / 2;

        requestedOutputSamples = 0.0;
        framesSkipped = 0;

        phaseVocoder.Reset();
    }

    public void RequestOutputSamples(double samples)
    {
        requestedOutputSamples += samples;
    }

    /// <summary>
    /// A ratio of 1.2 with a hop of 256 adds 307.2 samples.
    /// </summary>
    public void RequestOutputSamplesFromStretchRatio(double stretchRatio)
    {
        RequestOutputSamples(stretchRatio * phaseVocoder.HopSize);
    }

    public void SetFrequencyRange(int firstBinToProcess, int lastBinToProcess)
    {
        firstBin = firstBinToProcess;
        lastBin = lastBinToProcess;
    }

    protected override void ProcessFrame(ArraySlice frame)
    {
        while (true)
        {
            // For example, a budget of 600 with a hop of 256 runs the vocoder twice (600, then
            // 344) and keeps 88 for later frames.
            double outputFrameCount = requestedOutputSamples / phaseVocoder.HopSize;

            if (outputFrameCount >= 1)
            {
                phaseVocoder.ProcessRange(frame, framesSkipped, firstBin, lastBin);

                requestedOutputSamples -= phaseVocoder.HopSize;
                // Setting this to -1 makes the ++ on exit leave 0 after a frame with output. The
                // first call in each frame therefore gets the number of earlier frames that
                // produced nothing, and any extra call in the same frame gets -1.
                framesSkipped = -1;
            }
            else
            {
                ++framesSkipped;
                break;
            }
        }
    }
} // class TimeStretcher
