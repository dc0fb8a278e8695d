/*
 * Shifts pitch by reading the mono mix of the input, resampling it linearly into a shared buffer,
 * and then time-stretching that buffer with one or two phase-vocoder stretchers. Each stretcher
 * has its own reader on the shared buffer and handles its own band of frequency bins. All
 * stretchers write into one mixdown buffer, which is written as mono to every output channel. When
 * both ratios are within 0.005 of 1, the input is copied straight through instead. Leaving
 * stretching mode resets the stretchers once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drasaren.DSPUtilities
{
    public class PitchShifter
    {
        private readonly float sampleRate;
        private bool useTwoLayers;

        private readonly TimeStretcherSpec[] timeStretcherSpecs;
        private readonly StereoBuffer inputBuffer;
        private readonly IReadableBuffer monoInputBuffer;
        private readonly SharedReaderBuffer monoResampledInputBuffer;
        private readonly LinearResampler resampler;
        private readonly SampleAccumulator resampledTimeCounter;
        private readonly AsyncMixdownBuffer mixdownBuffer;
        private readonly StereoBuffer outputBuffer;
        private readonly List<ParallelTimeStretcher> timeStretchers;

        /// <summary>
        /// Set while ratios need processing, so the stretcher state is cleared only once when
        /// processing switches to pass-through.
        /// </summary>
        private bool wasStretching;

        public PitchShifter(
            float sampleRate,
            float padTime,
            StereoBuffer inputBuffer,
            StereoBuffer outputBuffer)
        {
            this.sampleRate = sampleRate;
            // With two layers, the low band gets longer frames. The frame size for each layer
            // comes from CreateTimeStretcher.
            timeStretcherSpecs = useTwoLayers ? TimeStretcherSpecsWithLayers : TimeStretcherSpecsWithoutLayers;

            double maxFrameSizeMs = 0.0;
            foreach (var spec in timeStretcherSpecs)
            {
                if (spec.FrameSizeMs > maxFrameSizeMs)
                {
                    maxFrameSizeMs = spec.FrameSizeMs;
                }
            }
            // Despite the name, this is the largest stretcher frame. At 48000 Hz, 46 ms gives 2048
            // samples and 23 ms gives 1024.
            var minStretcherFrameSize = ClosestPowerOfTwoForTimeMs((int)sampleRate, maxFrameSizeMs);

            this.inputBuffer = inputBuffer;
            monoInputBuffer = inputBuffer.GetMonoReader();
            // The shared buffer holds two of the largest frames, scaled by padTime. For example,
            // 1024 samples with padTime 0.5 gives 3072.
            int resampledAudioLen = Mathf.CeilToInt(2 * (minStretcherFrameSize * (1.0f + padTime)));
            monoResampledInputBuffer = new SharedReaderBuffer(resampledAudioLen);
            resampler = new LinearResampler(monoResampledInputBuffer);
            this.outputBuffer = outputBuffer;

            resampledTimeCounter = new SampleAccumulator();

            this.mixdownBuffer = new AsyncMixdownBuffer(resampledAudioLen);
            timeStretchers = timeStretcherSpecs
                .Select(s => CreateTimeStretcher(s, resampledAudioLen))
                .ToList();
            UpdateFrequencyRanges();
        }

        /// <summary>
        /// Below 350 Hz, 46 ms frames use a hop of one eighth. Above 350 Hz, 23 ms frames use a hop
        /// of one quarter, and the null end means up to Nyquist.
        /// </summary>
        private static readonly TimeStretcherSpec[] TimeStretcherSpecsWithLayers =
        {
            new TimeStretcherSpec(46.0, 8, 0, 350),
            new TimeStretcherSpec(23.0, 4, 350, null),
        };

        private static readonly TimeStretcherSpec[] TimeStretcherSpecsWithoutLayers =
        {
            new TimeStretcherSpec(23.0, 4, 0, null),
        };

        private ParallelTimeStretcher CreateTimeStretcher(TimeStretcherSpec spec, int bufferSize)
        {
            int frameSize = ClosestPowerOfTwoForTimeMs((int)sampleRate, spec.FrameSizeMs);
            // At 48000 Hz, 23 ms rounds to 1024 samples, and a denominator of 4 gives a hop of
            // 256.
            int hopSize = frameSize / spec.HopDenominator;
            return new ParallelTimeStretcher(
                frameSize,
                hopSize,
                bufferSize,
                monoResampledInputBuffer.GetReader(),
                mixdownBuffer.GetWriter());
        }

        /// <summary>
        /// The stretcher reset restores the full bin range, so the frequency ranges must be
        /// reapplied after it.
        /// </summary>
        public void Reset()
        {
            inputBuffer.Reset();
            outputBuffer.Reset();
            resampler.Reset();
            monoResampledInputBuffer.Clear();
            mixdownBuffer.Clear();
            foreach (var stretcher in timeStretchers)
            {
                stretcher.Reset();
            }
            UpdateFrequencyRanges();
            resampledTimeCounter.Reset();
        }

        private void UpdateFrequencyRanges()
        {
            for (int i = 0; i < timeStretcherSpecs.Length; i++)
            {
                var spec = timeStretcherSpecs[i];
                var stretcher = timeStretchers[i];
                double endFrequency = spec.EndFrequency ?? sampleRate / 2.0;
                // Truncates a frequency to its bin. For example, 350 Hz at 48000 Hz with 2048 bins
                // gives 14.93, which becomes 14; Nyquist maps to FrameSize / 2.
                Func<double, int> frequencyToBin = f => (int)(f / sampleRate * stretcher.FrameSize);
                stretcher.SetFrequencyRange(frequencyToBin(spec.StartFrequency), frequencyToBin(endFrequency));
            }
        }

        public void ProcessAudio(double stretchRatio, double resampleRatio)
        {
            // Deviations of up to 0.005 in either ratio count as no change and take the
            // pass-through branch.
            bool needsProcessing = Math.Abs(resampleRatio - 1.0) > 0.005 || Math.Abs(stretchRatio - 1.0) > 0.005;
            if (needsProcessing)
            {
                wasStretching = true;
                float resampleFactor = (float)resampleRatio;
                int samplesResampled = ProcessorExtensions.Process<float>(resampler, resampleFactor, monoInputBuffer, int.MaxValue);
                // Converts the resampled count into whole output samples, carrying the rounding
                // remainder into the next call.
                int samplesToRequest = resampledTimeCounter.Accumulate(samplesResampled, stretchRatio);
                double totalStretchRatio = stretchRatio * resampleRatio;
                for (int i = 0; i < timeStretchers.Count; i++)
                {
                    timeStretchers[i].RequestOutputSamples(samplesToRequest);
                    timeStretchers[i].Process(totalStretchRatio);
                }
                // WriteMono copies the mixdown into left, right and mono alike.
                outputBuffer.WriteMono(mixdownBuffer);
            }
            else
            {
                // Only on the first pass-through block after stretching are the stretchers, shared
                // buffer and mixdown cleared, so stale frames are not replayed later.
                if (wasStretching)
                {
                    for (int i = 0; i < timeStretchers.Count; i++)
                    {
                        timeStretchers[i].Reset();
                    }
                    UpdateFrequencyRanges();
                    monoResampledInputBuffer.Clear();
                    mixdownBuffer.Clear();
                    wasStretching = false;
                }
                inputBuffer.CopyTo(outputBuffer);
            }
        }

        /// <summary>
        /// Keeps doubling while the next power of two is closer to the requested length in
        /// milliseconds. The search starts at 2, so 2 is the smallest result.
        /// </summary>
        private static int ClosestPowerOfTwoForTimeMs(int samplerate, double lengthMs)
        {
            Func<int, double> distance = samples => Math.Abs(lengthMs - (double)samples / samplerate * 1000.0);
            int powerOfTwo = 1;
            int nextPowerOfTwo = 2;
            do
            {
                powerOfTwo *= 2;
                nextPowerOfTwo *= 2;
            } while (distance(nextPowerOfTwo) < distance(powerOfTwo));
            return powerOfTwo;
        }

        private class TimeStretcherSpec
        {
            public readonly double FrameSizeMs;
            public readonly int HopDenominator;
            public readonly double StartFrequency;
            public readonly double? EndFrequency;

            public TimeStretcherSpec(
                double frameSizeMs,
                int hopDenominator,
                double startFrequency,
                double? endFrequency)
            {
                FrameSizeMs = frameSizeMs;
                HopDenominator = hopDenominator;
                StartFrequency = startFrequency;
                EndFrequency = endFrequency;
            }
        }

        /// <summary>
        /// Pairs one TimeStretcher with a reader on the shared resampled buffer and a writer into
        /// the mixdown buffer. samplesMissing tracks requested output not yet produced.
        /// </summary>
        private class ParallelTimeStretcher
        {
            public readonly int FrameSize;
            public readonly int HopSize;

            private readonly IReReadableBuffer input;
            private readonly TimeStretcher timeStretcher;
            private readonly IProcessor output;

            private int samplesMissing;

            public ParallelTimeStretcher(
                int frameSize,
                int hopSize,
                int phaseVocoderBufferSize,
                IReReadableBuffer input,
                IProcessor output)
            {
                FrameSize = frameSize;
                HopSize = hopSize;
                this.input = input;
                this.output = output;
                timeStretcher = new TimeStretcher(frameSize, hopSize, phaseVocoderBufferSize);
            }

            public void RequestOutputSamples(int samples)
            {
                samplesMissing += samples;
            }

            public void Reset()
            {
                timeStretcher.Reset();
                samplesMissing = 0;
            }

            public void SetFrequencyRange(int firstBinToProcess, int lastBinToProcess)
            {
                timeStretcher.SetFrequencyRange(firstBinToProcess, lastBinToProcess);
            }

            public void Process(double stretchRatio)
            {
                int readCapacity = input.ReadCapacity;
                // Nothing runs until a full frame is buffered, so requests accumulate in
                // samplesMissing.
                if (readCapacity < FrameSize)
                {
                    return;
                }

                double SMOOTHING = 0.2;
                // Blends the backlog ratio into the stretch ratio. For example, 512 missing
                // samples, 2500 readable, a 1024 frame and ratio 1.2 give 512/2048 = 0.25, then
                // 0.2*0.25 + 0.8*1.2 = 1.01. The divisor is readable samples rounded down to whole
                // frames.
                double usedSamples = (double)samplesMissing / (readCapacity - readCapacity % FrameSize);
                double stretchRatio2 = SMOOTHING * usedSamples + (1 - SMOOTHING) * stretchRatio;

                while (input.ReadCapacity >= FrameSize)
                {
                    timeStretcher.RequestOutputSamplesFromStretchRatio(stretchRatio2);

                    ProcessorExtensions.ProcessBuffer(timeStretcher, input, FrameSize);
                    // Rewinds all but one hop, so the next frame starts HopSize later and overlaps
                    // this one.
                    input.RewindRead(FrameSize - HopSize);

                    int samplesProcessed = ProcessorExtensions.ProcessBuffer(output, timeStretcher.Output, int.MaxValue);
                    // Every sample the stretcher produced is drained to the mixdown writer and
                    // subtracted from the backlog.
                    samplesMissing -= samplesProcessed;
                }
            }
        }
    }
}
