/*
 * Static wrapper around the native "micfeed" library that records audio into a native ring buffer
 * and reads it back as floats. The engine is created lazily on first use. Start sets the shared
 * sampleRate and bufferLengthSeconds, then creates and starts the recorder. GetBufferLength
 * (seconds × rate) is the ring size that the position and read calls work within.
 * GetBufferAtOffset and GetBuffer read 16-bit samples and scale them to floats.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Drasaren.MicrophoneOld
{
	public class MicrophoneBridge
	{
		[DllImport("micfeed")] static private extern void createEngine();
		[DllImport("micfeed")] static private extern void createAudioRecorder(int bufferSizeSampless, int sampleRate);
		[DllImport("micfeed")] static private extern int startRecording(int stereoRecording);
		[DllImport("micfeed")] static private extern void stopRecording();
		[DllImport("micfeed")] static private extern int getMicData([Out,MarshalAs(UnmanagedType.LPArray, SizeConst=0, SizeParamIndex=1)] short[] sampleBuffer);
		[DllImport("micfeed")] static private extern int getMicDataAtOffset([Out,MarshalAs(UnmanagedType.LPArray, SizeConst=0, SizeParamIndex=1)] short[] sampleBuffer, int length, int offset);
		[DllImport("micfeed")] static private extern int getRecPosition();
		[DllImport("micfeed")] static private extern int isRecording();
		[DllImport("micfeed")] static private extern void releaseResources();
		
		/// <summary>
		/// Guards every native call path; IsCapturing reports false until the engine exists, and
		/// Deinitialize clears the flag so the next Start or GetRecordPosition creates it again.
		/// </summary>
		static private bool _engineCreated = false;
		
		/// <summary>
		/// Holds 16000 until Start overwrites it; GetBufferLength depends on both this value and
		/// bufferLengthSeconds.
		/// </summary>
		static int sampleRate = 16000;
		public static int bufferLengthSeconds;
		
		static void init()
		{
			Debug.Log( "AndroidMicrophone Old init()" );
			createEngine();
			_engineCreated = true;
		}
		
		public static void Deinitialize()
		{
			Debug.Log( "AndroidMicrophone Old deinit()" );
			releaseResources();
			_engineCreated = false;
		}

		public static int GetRecordPosition()
		{
			if ( !_engineCreated )
				init();
			
			// Returns 0 while idle, so no position is derived from a stopped recorder.
			if ( !IsCapturing() )
				return 0;

			// getRecPosition is multiplied by sampleRate before dividing by 1000, so 44100 gives
			// 44.1 per unit. The result wraps into the ring length.
			return (int)((long)getRecPosition() * sampleRate / 1000 % GetBufferLength());
		}

		public static void Start( bool stereoRecording, int recordingLengthSeconds, int sampleRateHz )
		{
			Debug.Log( "AndroidMicrophone Old Start()" );
			Debug.Log( "Device model is " + SystemInfo.deviceModel );
			// This device model forces 48000 Hz, overriding whatever rate the caller requested.
			if ( SystemInfo.deviceModel == "GT-P7300" )
			{
				Debug.Log( "Device is a motorola razr, setting sampling rate to 48Khz since everything else doesn't work." );
				sampleRateHz = 48000;
			}
			
			if (!_engineCreated)
				Drasaren.MicrophoneOld.MicrophoneBridge.init();

			sampleRate = sampleRateHz;
			bufferLengthSeconds = recordingLengthSeconds;
			// The recorder size is in samples; for example, 1 s at 22050 Hz gives 22050.
			createAudioRecorder(GetBufferLength(), sampleRate);

			// stereo recording
			int stereoRecordingSwitch = 0;
			if (stereoRecording) stereoRecordingSwitch = 1;
			startRecording(stereoRecordingSwitch);
		}

		public static bool IsCapturing()
		{
			if (!_engineCreated)
				return false;
			
			// Any non-zero native result counts as capturing.
			return isRecording() == 0 ? false : true;
		}

		public static void EndSession()
		{
			Debug.Log( "AndroidMicrophone Old End()" );
			stopRecording();
		}

		public static float[] GetBuffer()
		{
			short[] signal = new short[GetBufferLength()];
			float[] signalFloat = new float[GetBufferLength()];
			getMicData( signal );
			for ( int i = 0; i < signal.Length; ++i )
				signalFloat[i] = (float)signal[i] / 32767.0f;

			return signalFloat;
		}

		public static void GetBufferAtOffset( float[] buffer, int offset )
		{
			// The number of samples read equals the caller's array length, starting at the given
			// ring offset.
			short[] signal = new short[buffer.Length];

			// Only logs, and only in debug builds; the read still runs.
			if ( Debug.isDebugBuild && !IsCapturing() )
				Debug.Log( "We aren't recording but trying to use GetBuffer!" );

			getMicDataAtOffset( signal, buffer.Length, offset );
			for ( int i = 0; i < signal.Length; ++i )
				buffer[i] = (float)signal[i] / 32767.0f;
		}

		public static int GetBufferLength()
		{
			return bufferLengthSeconds * sampleRate;
		}
	}
}
