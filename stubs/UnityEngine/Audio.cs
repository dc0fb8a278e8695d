// Stand-in for Unity's audio: AudioClip (float samples), AudioSource, AudioSettings, AudioListener,
// AudioLowPassFilter, and the Microphone device (recording from a WAV file as game time passes).
// Each frame the playing sources are rendered in DSP blocks through the OnAudioFilterRead of the
// components on their object, then of those on the AudioListener's object; the mix can go to a WAV file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Audio playback is computed in software here rather than played on a device, so these classes
    /// differ from Unity's mainly where noted. Each call to AudioRenderer.RenderFrame brings the
    /// rendered sample count up to Time.time in blocks of AudioSettings.bufferLength frames, and
    /// dspTime is derived from that count. The Microphone fills its clip the same way, stretching
    /// the WAV file's samples to the requested rate by linear interpolation. The mix keeps a
    /// running peak over about one second.
    /// </summary>
    public enum AudioType { UNKNOWN = 0, WAV = 20, MPEG = 13, OGGVORBIS = 14 }

    public sealed class AudioClip : Object
    {
        internal float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }
        /// <summary>
        /// Always false in this stub, whereas Unity reports the clip's load-in-background import
        /// setting.
        /// </summary>
        public bool loadInBackground { get { return false; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = data.Length == 0 ? 0f : data[(start + i) % data.Length];
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < buffer.Length && data.Length > 0; i++) data[(start + i) % data.Length] = buffer[i];
            return true;
        }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// A plain writable field in this stub, whereas Unity's outputSampleRate is a read-only
        /// property giving the device rate. Changing it here also rescales dspTime, PlayScheduled
        /// and SetScheduledEndTime, which all divide or multiply by it.
        /// </summary>
        public static int outputSampleRate = 44100;
        public static int bufferLength = 1024;
        public static double dspTime { get { return (double)AudioRenderer.renderedFrames / outputSampleRate; } }

        public static void GetDSPBufferSize(out int length, out int numBuffers)
        {
            length = bufferLength;
            numBuffers = 4;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        /// <summary>
        /// Process never reads this, so the filter is a plain one-pole smoother with no resonant
        /// peak near the cutoff, unlike Unity's low-pass, where the Q shapes the response there.
        /// </summary>
        public float lowpassResonanceQ = 1f;
        internal float stateL, stateR;

        internal void Process(float[] block, int channels)
        {
            float a = 1f - (float)Math.Exp(-2.0 * Math.PI * cutoffFrequency / AudioSettings.outputSampleRate);
            for (int i = 0; i < block.Length; i += channels)
            {
                stateL += a * (block[i] - stateL);
                block[i] = stateL;
                if (channels > 1)
                {
                    stateR += a * (block[i + 1] - stateR);
                    block[i + 1] = stateR;
                }
            }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        float volumeValue = 1f;
        /// <summary>Kept within 0 and 1, as Unity keeps it.</summary>
        public float volume { get { return volumeValue; } set { volumeValue = Math.Max(0f, Math.Min(1f, value)); } }
        public float pitch = 1f;
        public float panStereo;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        /// <summary>
        /// spatialBlend and priority are stored but never read by Render. Sources are therefore
        /// never attenuated by distance or dropped for lower priority, as Unity can do when voices
        /// run short.
        /// </summary>
        public float spatialBlend;
        public int priority = 128;
        internal double position;
        internal bool playing, paused;
        internal long startFrame = -1, endFrame = long.MaxValue;
        readonly List<KeyValuePair<AudioClip, double>> oneShots = new List<KeyValuePair<AudioClip, double>>();

        public bool isPlaying { get { return (playing && !paused) || oneShots.Count > 0; } }

        public float time
        {
            get { return clip == null ? 0f : (float)(position / clip.frequency); }
            set { timeSamples = clip == null ? 0 : (int)(value * clip.frequency); }
        }

        public int timeSamples
        {
            get { return (int)position; }
            set { position = value; timeSet = true; }
        }

        bool timeSet;

        public void Play() { PlayAt(AudioRenderer.renderedFrames); }

        public void PlayDelayed(float delay) { PlayAt(AudioRenderer.renderedFrames + (long)(delay * AudioSettings.outputSampleRate)); }

        public void PlayScheduled(double time) { PlayAt((long)Math.Round(time * AudioSettings.outputSampleRate)); }

        /// <summary>Plays from the time set last (Stop and a clip's end rewind it); a playing
        /// source starts again from the beginning unless a time was set since.</summary>
        void PlayAt(long frame)
        {
            if (playing && !paused && !timeSet) position = 0;
            timeSet = false;
            playing = true;
            paused = false;
            startFrame = frame;
            endFrame = long.MaxValue;
            AudioRenderer.Register(this);
        }

        public void SetScheduledEndTime(double time) { endFrame = (long)Math.Round(time * AudioSettings.outputSampleRate); }

        public void Stop()
        {
            playing = paused = false;
            position = 0;
            oneShots.Clear();
        }

        public void Pause() { if (playing) paused = true; }
        public void UnPause() { paused = false; }

        public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null) return;
            oneShots.Add(new KeyValuePair<AudioClip, double>(oneShot, 0));
            AudioRenderer.Register(this);
            oneShotVolumes.Add(volumeScale);
        }

        readonly List<float> oneShotVolumes = new List<float>();

        /// <summary>Renders one block (interleaved, the output's channel count) that starts at blockStart.</summary>
        internal bool Render(float[] block, int channels, long blockStart)
        {
            int frames = block.Length / channels;
            bool any = false;
            if (playing && !paused)
            {
                for (int f = 0; f < frames; f++)
                {
                    long now = blockStart + f;
                    if (now < startFrame) continue;
                    if (now >= endFrame) { playing = false; position = 0; break; }
                    any = true;
                    if (clip == null) continue;
                    // Before the clip's start (a time set below 0) is silence.
                    if (position < 0) { position += pitch; continue; }
                    if (position >= clip.samples)
                    {
                        if (loop && clip.samples > 0) position %= clip.samples;
                        else { playing = false; position = 0; break; }
                    }
                    AddFrame(block, f, channels, clip, position, mute ? 0f : volume);
                    position += pitch;
                }
            }
            for (int s = oneShots.Count - 1; s >= 0; s--)
            {
                var shot = oneShots[s];
                double pos = shot.Value;
                for (int f = 0; f < frames && pos < shot.Key.samples; f++, pos += pitch)
                    AddFrame(block, f, channels, shot.Key, pos, mute ? 0f : volume * oneShotVolumes[s]);
                any = true;
                if (pos >= shot.Key.samples) { oneShots.RemoveAt(s); oneShotVolumes.RemoveAt(s); }
                else oneShots[s] = new KeyValuePair<AudioClip, double>(shot.Key, pos);
            }
            return any;
        }

        void AddFrame(float[] block, int f, int channels, AudioClip c, double pos, float gain)
        {
            int i = (int)pos;
            for (int ch = 0; ch < channels; ch++)
            {
                int src = Math.Min(ch, c.channels - 1);
                float v = c.data.Length == 0 ? 0f : c.data[(i * c.channels + src) % c.data.Length];
                float pan = channels == 2 ? (ch == 0 ? Math.Min(1f, 1f - panStereo) : Math.Min(1f, 1f + panStereo)) : 1f;
                block[f * channels + ch] += v * gain * pan;
            }
        }
    }

    /// <summary>The audio thread of the stand-in: renders the playing sources as game time passes.</summary>
    public static class AudioRenderer
    {
        internal static long renderedFrames;
        static readonly List<AudioSource> sources = new List<AudioSource>();
        static BinaryWriter wavOut;
        static long wavFrames;
        public const int Channels = 2;
        /// <summary>The last rendered mix block, for tests.</summary>
        public static float PeakOfLastSecond { get; private set; }
        static readonly Queue<float> peaks = new Queue<float>();

        internal static void Register(AudioSource s) { if (!sources.Contains(s)) sources.Add(s); }

        internal static void Reset()
        {
            renderedFrames = 0;
            sources.Clear();
            peaks.Clear();
            PeakOfLastSecond = 0f;
            Microphone.ResetDevice();
        }

        /// <summary>Writes the mix to a 16-bit stereo WAV file from now on.</summary>
        public static void WriteMixTo(string path)
        {
            wavOut = new BinaryWriter(File.Create(path));
            wavOut.Write(new byte[44]);
            wavFrames = 0;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => CloseMix();
        }

        public static void CloseMix()
        {
            if (wavOut == null) return;
            var w = wavOut;
            wavOut = null;
            WavFile.WriteHeader(w, AudioSettings.outputSampleRate, Channels, wavFrames);
            w.Dispose();
        }

        internal static void RenderFrame()
        {
            Microphone.Advance();
            long target = (long)Math.Round((double)Time.time * AudioSettings.outputSampleRate);
            int block = AudioSettings.bufferLength;
            while (renderedFrames + block <= target) RenderBlock(block);
        }

        static void RenderBlock(int frames)
        {
            var mix = new float[frames * Channels];
            sources.RemoveAll(s => s.destroyed || (!s.playing && !s.isPlaying));
            foreach (var source in sources.ToArray())
            {
                if (!source.enabled || !source.gameObject.activeInHierarchy) continue;
                var block = new float[frames * Channels];
                if (!source.Render(block, Channels, renderedFrames)) continue;
                Filter(source.gameObject, block);
                for (int i = 0; i < mix.Length; i++) mix[i] += block[i];
            }
            var listener = Object.FindObjectOfType<AudioListener>();
            if (listener != null) Filter(listener.gameObject, mix);
            float peak = 0f;
            for (int i = 0; i < mix.Length; i++)
            {
                mix[i] *= AudioListener.volume;
                peak = Math.Max(peak, Math.Abs(mix[i]));
            }
            peaks.Enqueue(peak);
            while (peaks.Count * frames > AudioSettings.outputSampleRate) peaks.Dequeue();
            PeakOfLastSecond = peaks.Max();
            if (wavOut != null)
            {
                foreach (var v in mix) wavOut.Write((short)Math.Max(-32768, Math.Min(32767, Math.Round(v * 32767f))));
                wavFrames += frames;
            }
            renderedFrames += frames;
        }

        static void Filter(GameObject go, float[] block)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (c is AudioLowPassFilter lp && lp.enabled) lp.Process(block, Channels);
                else if (c is MonoBehaviour mb && mb.enabled && mb.awoken)
                {
                    if (Messages.Find(mb.GetType(), "OnAudioFilterRead") != null) Messages.Send(mb, "OnAudioFilterRead", block, Channels);
                }
            }
        }
    }

    /// <summary>The microphone device: records from the WAV file named by WavFile (silence without one).</summary>
    public static class Microphone
    {
        /// <summary>The WAV file the device "hears", from the start of each recording.</summary>
        public static string WavFile;
        static float[] source;
        static int sourceRate;
        static AudioClip recording;
        static bool recordingLoop, isRecordingValue;
        static double recordStartTime;
        static long written;

        /// <summary>
        /// Always this one name in this stub, and Start, End, IsRecording and GetPosition ignore
        /// the deviceName they are given. Unity instead lists the machine's actual recording
        /// devices.
        /// </summary>
        public static string[] devices { get { return new[] { "Stand-in microphone" }; } }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (frequency <= 0) frequency = 44100;
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            recordingLoop = loop;
            isRecordingValue = true;
            recordStartTime = Time.time;
            written = 0;
            source = null;
            if (WavFile != null)
            {
                var wav = UnityEngine.WavFile.Read(WavFile, out sourceRate);
                source = wav;
            }
            return recording;
        }

        public static void End(string deviceName) { isRecordingValue = false; }

        public static bool IsRecording(string deviceName) { return isRecordingValue; }

        public static int GetPosition(string deviceName)
        {
            if (recording == null || recording.samples == 0) return 0;
            return (int)(written % recording.samples);
        }

        internal static void ResetDevice()
        {
            recording = null;
            isRecordingValue = false;
            written = 0;
        }

        internal static void Advance()
        {
            if (!isRecordingValue || recording == null) return;
            long target = (long)((Time.time - recordStartTime) * recording.frequency);
            if (!recordingLoop) target = Math.Min(target, recording.samples);
            for (; written < target; written++)
            {
                float v = 0f;
                if (source != null && source.Length > 0)
                {
                    double at = (double)written * sourceRate / recording.frequency;
                    int i = (int)at;
                    if (i + 1 < source.Length) v = (float)(source[i] + (source[i + 1] - source[i]) * (at - i));
                }
                recording.data[written % recording.samples] = v;
            }
            if (!recordingLoop && written >= recording.samples) isRecordingValue = false;
        }
    }

    /// <summary>Reads and writes WAV files (PCM 8/16/24/32-bit or IEEE float); reading gives mono samples.</summary>
    public static class WavFile
    {
        public static float[] Read(string path, out int sampleRate)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                if (new string(r.ReadChars(4)) != "RIFF") throw new InvalidDataException("not a RIFF file: " + path);
                r.ReadInt32();
                if (new string(r.ReadChars(4)) != "WAVE") throw new InvalidDataException("not a WAVE file: " + path);
                int format = 1, channels = 1, bits = 16;
                sampleRate = 44100;
                while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                {
                    string id = new string(r.ReadChars(4));
                    int size = r.ReadInt32();
                    long next = r.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        format = r.ReadInt16();
                        channels = r.ReadInt16();
                        sampleRate = r.ReadInt32();
                        r.ReadInt32();
                        r.ReadInt16();
                        bits = r.ReadInt16();
                        if (format == 0xFFFE && size >= 26) { r.ReadInt16(); r.ReadInt16(); r.ReadInt32(); format = r.ReadInt16(); }
                    }
                    else if (id == "data")
                    {
                        int bytesPer = bits / 8;
                        int frames = (int)Math.Min(size, r.BaseStream.Length - r.BaseStream.Position) / (bytesPer * channels);
                        var result = new float[frames];
                        for (int f = 0; f < frames; f++)
                        {
                            float sum = 0f;
                            for (int c = 0; c < channels; c++) sum += ReadSample(r, format, bits);
                            result[f] = sum / channels;
                        }
                        return result;
                    }
                    r.BaseStream.Position = next;
                }
                throw new InvalidDataException("no data chunk: " + path);
            }
        }

        static float ReadSample(BinaryReader r, int format, int bits)
        {
            if (format == 3) return bits == 64 ? (float)r.ReadDouble() : r.ReadSingle();
            switch (bits)
            {
                case 8: return (r.ReadByte() - 128) / 128f;
                case 16: return r.ReadInt16() / 32768f;
                case 24: { int v = r.ReadByte() | (r.ReadByte() << 8) | ((sbyte)r.ReadByte() << 16); return v / 8388608f; }
                default: return r.ReadInt32() / 2147483648f;
            }
        }

        /// <summary>Writes a 16-bit PCM WAV file.</summary>
        public static void Write(string path, float[] interleaved, int channels, int sampleRate)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[44]);
                foreach (var v in interleaved) w.Write((short)Math.Max(-32768, Math.Min(32767, Math.Round(v * 32767f))));
                WriteHeader(w, sampleRate, channels, interleaved.Length / channels);
            }
        }

        internal static void WriteHeader(BinaryWriter w, int rate, int channels, long frames)
        {
            w.Seek(0, SeekOrigin.Begin);
            int dataBytes = (int)(frames * channels * 2);
            w.Write("RIFF".ToCharArray()); w.Write(36 + dataBytes); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)channels);
            w.Write(rate); w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(dataBytes);
            w.Seek(0, SeekOrigin.End);
        }
    }
}
