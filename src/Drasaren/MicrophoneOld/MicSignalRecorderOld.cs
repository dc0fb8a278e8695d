/*
 * Records microphone audio into a fixed buffer of four seconds and turns it into an AudioClip for
 * playback. The caller first sets MicSignalFeederReference, then calls BeginRecording, which
 * registers OnSignalReceived as a sink on the feeder. Incoming chunks are written into the buffer
 * until it is full. At that point EndRecording runs on its own, removes the sink and copies the
 * buffer into the AudioSource clip. StartPlayback and StopPlayback then drive that AudioSource.
 */
using UnityEngine;
using Drasaren.MicrophoneOld;

namespace Drasaren.MicrophoneOld
{
	public class MicSignalRecorderOld : MonoBehaviour
	{
		public MicSignalRecorderOld () {}

		/// <summary>
		/// Sized as sample rate × recordingBufLengthSec; for example, 44100 Hz × 4 gives 176400
		/// samples.
		/// </summary>
		float			[]recordingBuf;
		int				recordingBufSampleRate;
		int				recordedSampleCount;
		bool			isRecording;
		bool			recordingCopyingDone;

		int				recordingBufLengthSec = 4;

		MicSignalFeederOld	micSignalFeederPop;

		public MicSignalFeederOld MicSignalFeederReference
		{
			get
			{
				return micSignalFeederPop;
			}
			set
			{
				micSignalFeederPop = value;
			}
		}
		
		////////////// MonoBehavior interface /////////////
		void Start()
		{
			// Adds an AudioSource when none exists and turns off playOnAwake, so the empty source
			// does not play on its own.
			if ( GetComponent<AudioSource>() == null )
			{
				gameObject.AddComponent<AudioSource>();
				GetComponent<AudioSource>().playOnAwake = false;
			}
		}

		public void ClearClip()
		{
			recordingBuf = null;
			if ( GetComponent<AudioSource>() != null )
				GetComponent<AudioSource>().clip = null;
		}

		void ResetRecordingBufferToZero()
		{
			for ( int i = 0; i < recordingBuf.Length; ++i )
				recordingBuf[i] = 0;
			recordedSampleCount = 0;
		}
		
		// filter for MicSignalFeederPop input
		public void OnSignalReceived( float[] signal, int numSamples, int numChannels, double timeStamp )
		{
			if ( !isRecording )
				return;
			
			// Iterates over signal.Length and ignores numSamples; with 882-sample chunks (44100 ×
			// 0.02), 200 chunks fill 176400 samples exactly.
			for ( int i = 0; i < signal.Length; ++i )
			{
				recordingBuf[recordedSampleCount] = signal[i];
				recordedSampleCount++;
				
				// On reaching the end, the write index wraps to 0 before EndRecording is called.
				if ( recordedSampleCount == recordingBuf.Length )
				{
					recordedSampleCount = 0;
					if ( !recordingCopyingDone )
						EndRecording();
				}
			}
		}
		
		public void BeginRecording()
		{
			int sampleRate = micSignalFeederPop.GetSampleRate();
			// The buffer is reallocated only when it is missing or the feeder's rate has changed;
			// otherwise it is reused and zeroed.
			if ( recordingBuf == null || sampleRate != recordingBufSampleRate )
			{
				recordingBufSampleRate = sampleRate;
				recordingBuf = new float[recordingBufSampleRate*recordingBufLengthSec];
			}
			// AddSink uses Dictionary.Add, and RemoveSink only queues the key until the feeder's
			// next Update. Starting a new recording in the same frame as ending one would
			// therefore add a key that is still present.
			micSignalFeederPop.AddSink(OnSignalReceived, "RecordMicSignalFeederData");
			ResetRecordingBufferToZero();
			isRecording = true;
		}
		
		public void EndRecording()
		{
			// Clearing the flag first makes any chunk still delivered before the sink is actually
			// removed return early.
			isRecording = false;
			micSignalFeederPop.RemoveSink("RecordMicSignalFeederData");
			
			// fill the buffer for playback
			if ( GetComponent<AudioSource>() != null )
			{
				// The clip is rebuilt only when it is missing, shorter than the buffer or at a
				// different frequency; SetData then writes the whole buffer from offset 0 as mono.
				if ( GetComponent<AudioSource>().clip == null ||
				    GetComponent<AudioSource>().clip.samples < recordingBuf.Length ||
				    GetComponent<AudioSource>().clip.frequency != recordingBufSampleRate )
				{
					GetComponent<AudioSource>().clip = AudioClip.Create("MicSignalFeederRecording", recordingBuf.Length, 1, recordingBufSampleRate, false);
				}
				GetComponent<AudioSource>().clip.SetData( recordingBuf, 0 );
			}
		}
		
		public bool IsRecordingActive()
		{
			return isRecording;
		}

		public void StartPlayback()
		{
			if ( GetComponent<AudioSource>() != null )
				GetComponent<AudioSource>().Play ();
		}
		
		public void StopPlayback()
		{
			if ( GetComponent<AudioSource>() != null )
				GetComponent<AudioSource>().Stop();
		}

		public bool HasClip()
		{
			return GetComponent<AudioSource>() != null && GetComponent<AudioSource>().clip != null;
		}

		public bool IsPlaying()
		{
			if ( GetComponent<AudioSource>() == null )
				return false;
			return GetComponent<AudioSource>().isPlaying;
		}
	}
}
