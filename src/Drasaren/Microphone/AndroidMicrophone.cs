/*
 * Static wrapper over the native "micfeed" recorder that keeps its settings in shared static
 * fields. The engine is created lazily by the first GetRecordingPosition or Start call. Start then
 * sizes the recorder to channelCount × sampleRateUsed samples, one second of audio per unit of
 * numBuffersToUse, and begins recording. The read methods copy 16-bit native samples into floats
 * in roughly −1..1. Start must come before any read, because channelCount stays 0 until then and
 * GetBufferLength would be 0.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Drasaren.Microphone
{
    public class AndroidMicrophone
    {
        [DllImport("micfeed")]
        private static extern void createEngine();

        [DllImport("micfeed")]
        private static extern void createAudioRecorder(int bufferSizeInFrames, int sampleRate);

        [DllImport("micfeed")]
        private static extern int startRecording(int source);

        [DllImport("micfeed")]
        private static extern void stopRecording();
		
        [DllImport ("micfeed")]
        private static extern int getMicData([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] short[] buffer);

        [DllImport ("micfeed")]
        private static extern int getMicDataAtOffset([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] short[] buffer, int max_samples, int offset);

        [DllImport ("micfeed")]
        private static extern int getRecPosition();
		
        [DllImport ("micfeed")]
        private static extern int isRecording();

        [DllImport ("micfeed")]
        private static extern void releaseResources();

        /// <summary>
        /// Set by Initialize and cleared by Deinit; IsRecordingActive reports false while it is
        /// false without creating the engine.
        /// </summary>
        private static bool isInit = false;

        /// <summary>
        /// Assigned from numBuffersToUse in Start and used only as the seconds multiplier in
        /// GetBufferLength.
        /// </summary>
        public static int channelCount;

        /// <summary>
        /// Stays 16000 until Start assigns the caller's (or the overridden) rate.
        /// </summary>
        private static int sampleRateUsed = 16000;

        private static void Initialize()
        {
            Debug.Log("AndroidMicrophone init()");
            createEngine();
            isInit = true;
        }

        public static void Deinit()
        {
            Debug.Log("AndroidMicrophone deinit()");
            releaseResources();
            isInit = false;
        }

        public static int GetRecordingPosition()
        {
            if (!isInit)
                Initialize();

            if (!IsRecordingActive())
            {
                return 0; //NOTE: At the moment this behavior does not match iPhone-version
            }

            // Converts milliseconds to samples using the full sample rate,
            // then wraps into the buffer.
            return (int)(((long)getRecPosition() * sampleRateUsed / 1000) % GetBufferLength());
        }

        /// <summary>
        /// Set to start recording, or abort prior recording and start new
        /// </summary>
        /// <param name="useMic"></param>
        /// <param name="numBuffersToUse">number of buffers</param>
        /// <param name="sampleRate"></param>
        public static void Start(bool useMic, int numBuffersToUse, int sampleRate)
        {
            Debug.Log("AndroidMicrophone Start()");

            Debug.Log("Device model is " + SystemInfo.deviceModel);

            // Exact model-string match; on that device the caller's requested rate is replaced by
            // 48000.
            if (SystemInfo.deviceModel == "motorola XT910") // motorola xhero (10.2)
            {
                Debug.Log("Device is a motorola razr, setting sampling rate to 48Khz since everything else doesn't work.");
                sampleRate = 48000;
            }

            if (!isInit)
                Initialize();

            // Both fields must be set before createAudioRecorder, because GetBufferLength reads
            // them to size the recorder.
            sampleRateUsed = sampleRate;
            channelCount = numBuffersToUse;

            createAudioRecorder(GetBufferLength(), sampleRateUsed);

            // Passes 1 for the microphone and 0 otherwise; the int result of startRecording is
            // discarded.
            int source = 0;
            if (useMic)
                source = 1;
            startRecording(source);
        }

        public static bool IsRecordingActive()
        {
            if (!isInit)
                return false;

            return (isRecording() != 0);
        }

        /// <summary>
        /// Only stops recording; the engine stays created and isInit stays true until Deinit.
        /// </summary>
        public static void End2()
        {
            Debug.Log("AndroidMicrophone End()");
            stopRecording();
        }

        public static float[] ReadMicSamples()
        {
            // Allocates two buffer-length arrays on every call. The count returned by getMicData
            // is ignored, so the whole buffer is converted.
            short[] buffer = new short[GetBufferLength()];

            float[] values = new float[GetBufferLength()];
            getMicData(buffer);

            for (int i = 0; i < buffer.Length; i++)
            {
                // Dividing by 32767 maps −32768 to about −1.00003, slightly past −1.
                values[i] = (float)buffer[i] / 32767;
            }
            return values;
        }

        /// <summary>
        /// The caller's array length sets how many samples are requested from offset; the
        /// not-recording check only logs, in debug builds.
        /// </summary>
        public static void ReadMicSamplesAtOffset(float[] values, int offset)
        {
            short[] buffer = new short[values.Length];

            if (Debug.isDebugBuild && !IsRecordingActive())
            {
                Debug.Log("We aren't recording but trying to use GetBuffer!");
            }

            getMicDataAtOffset(buffer, values.Length, offset);

            for (int i = 0; i < buffer.Length; i++)
            {
                values[i] = (float)buffer[i] / 32767;
            }
        }

        public static int GetBufferLength()
        {
            // Example: channelCount 2 at 16000 Hz gives 32000 samples.
            return (channelCount) * sampleRateUsed;
        }
    }
}
