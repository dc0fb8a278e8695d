/*
 * Wraps a native resonator instance through P/Invoke and holds its handle for the object's
 * lifetime. Each managed array is passed with a begin and end index covering the range the native
 * side should use. Calls need a live handle from the constructor, and the finalizer releases it.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Drasaren.DSPUtilities
{
    public class Resonator
    {
        private System.UIntPtr nativeInstance;

        [DllImport("PrivarenDSP")]
        [Obfuscation(Exclude = true)]
        private static extern System.UIntPtr ResonatorsInit(
            [MarshalAs(UnmanagedType.LPArray)] int[] delays,
            int delaysBegin,
            int delaysEnd,
            [MarshalAs(UnmanagedType.LPArray)] float[] amplitudes,
            int amplitudesBegin,
            int amplitudesEnd,
            float amplitudeBias);

        [DllImport("PrivarenDSP")]
        [Obfuscation(Exclude = true)]
        private static extern void ResonatorsDestroy(System.UIntPtr nativeInstance);

        [DllImport("PrivarenDSP")]
        [Obfuscation(Exclude = true)]
        private static extern void ResonatorsReset(System.UIntPtr nativeInstance);

        [DllImport("PrivarenDSP")]
        [Obfuscation(Exclude = true)]
        private static extern void ResonatorsProcess(
            System.UIntPtr nativeInstance,
            [MarshalAs(UnmanagedType.LPArray)] float[] inputSamples,
            int inputSamplesBegin,
            int inputSamplesEnd,
            [MarshalAs(UnmanagedType.LPArray)] float[] outputSamples,
            int outputSamplesBegin,
            int outputSamplesEnd,
            [MarshalAs(UnmanagedType.LPArray)] float[] airpressure,
            int airpressureBegin,
            int airpressureEnd,
            ref float outputAmplitude);

        [DllImport("PrivarenDSP")]
        [Obfuscation(Exclude = true)]
        private static extern void ResonatorsGetState(
            System.UIntPtr nativeInstance,
            int filterIndex,
            [MarshalAs(UnmanagedType.LPArray)] float[] bufferCopy,
            int bufferCopyBegin,
            int bufferCopyEnd,
            bool removeEnergy);

        [DllImport("PrivarenDSP")]
        [Obfuscation(Exclude = true)]
        private static extern void ResonatorsChangeParametersAndReset(
            System.UIntPtr nativeInstance,
            [MarshalAs(UnmanagedType.LPArray)] int[] delays,
            int delaysBegin,
            int delaysEnd,
            [MarshalAs(UnmanagedType.LPArray)] float[] amplitudes,
            int amplitudesBegin,
            int amplitudesEnd,
            float amplitudeBias);

        public Resonator(int[] delays, float[] amplitudes, float amplitudeBias)
        {
            // Passes the full ranges of delays and amplitudes; the native call returns the handle
            // that later calls use.
            nativeInstance = ResonatorsInit(
            delays, 0,
            delays.Length, amplitudes, 0, amplitudes.Length, amplitudeBias);
        }

        /// <summary>
        /// The handle is released only when the garbage collector finalizes this object.
        /// </summary>
        ~Resonator()
        {
            ResonatorsDestroy(nativeInstance);
        }

        public void Reset()
        {
            ResonatorsReset(nativeInstance);
        }

        /// <summary>
        /// Input covers samples[0..size), and output covers all of outputSamples. A null
        /// airpressure is sent as an empty range. The amplitude passes through a local by ref
        /// because an out parameter cannot be handed on directly.
        /// </summary>
        public void Process(float[] samples, int size, out float outputAmplitude, float[] outputSamples, float[] airpressure = null)
        {
            float amplitude = 0;
            ResonatorsProcess(
                nativeInstance,
                samples, 0,
                size,
                outputSamples,
                0, outputSamples.Length,
                airpressure, 0, airpressure != null ? airpressure.Length : 0,
                ref amplitude);
            outputAmplitude = amplitude;
        }

        public void GetState(int filterIndex, float[] bufferCopy, bool removeEnergy = false)
        {
            // bufferCopy's full length is the range the native side may fill for the given filter
            // index.
            ResonatorsGetState(nativeInstance, filterIndex, bufferCopy, 0, bufferCopy.Length, removeEnergy);
        }

        public void ChangeParameters(int[] delays, float[] amplitudes, float amplitudeBias)
        {
            // Changes delays, amplitudes and bias on the existing handle instead of creating a new
            // instance.
            ResonatorsChangeParametersAndReset(
                nativeInstance,
                delays, 0, delays.Length,
                amplitudes, 0, amplitudes.Length,
                amplitudeBias);
        }
    } // class Resonator
} // namespace Drasaren.DSPUtilities
