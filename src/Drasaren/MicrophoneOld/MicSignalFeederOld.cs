using UnityEngine;
using System;
using System.Collections.Generic;
using Drasaren.MicrophoneOld;

namespace Drasaren.MicrophoneOld
{
	[RequireComponent(typeof (AudioSource))]
	public class MicSignalFeederOld : MonoBehaviour
	{
		string		recordingDevice;
		int			lastPos;		// last position of native recording, to process incoming samples with delta
		int			processingPos;	// last position of synthetic native recording buffer to iterate audio chunks
		int 		samplingRate = 44100;
		DateTime 	recordingDateTime;
		double 		recordingAudioTimeSeconds;
		int 		sensitivityUpBackToNormalFrames;

		float[] 	audioChunkBuffer;
		float[] 	audioCircBuffer;
		int 		numAudioChunksReceived;
		public int 	audioChunkSzSamples;
		public float audioChunkSzSec = 0.02f; // audio chunks of 20ms length

		int 		mPopupReceiversCount;
		/// <summary>
		/// Sinks get the shared chunk buffer, which is overwritten on the next chunk. Copy it to
		/// keep it, and use numSamples rather than holding the array.
		/// </summary>
		public delegate void AudioSignalSink( float[] signal, int numSamples, int numChannels, double timeStamp );
		Dictionary<string, AudioSignalSink> audioSignalSinks;
		List<string> removedAudioSignalSinks = new List<string>();
		public int InitializationCount { get; private set; }

		// public methods

		public int GetSampleRate()
		{
			return samplingRate;
		}

		public int RecordingBufferLengthSeconds { get; set; }

		public double PlaybackAudioSpeed { get; set; }

		public void AddSink( AudioSignalSink sink, string sinkKey )
		{
			if ( audioSignalSinks == null )
				audioSignalSinks = new Dictionary<string, AudioSignalSink>();
			Debug.Log( "Adding audio signal sink: " + sinkKey );
			// Dictionary.Add throws on a duplicate key, so a sink key can be registered only once
			// until its removal has been applied.
			audioSignalSinks.Add( sinkKey, sink );
		}

		public void RemoveSink( string sinkKey )
		{
			if ( audioSignalSinks != null )
			{
				Debug.Log( "Removing audio signal sink: " + sinkKey );
				// Removal is deferred to the next SendRecordedSamples, so a sink removing itself
				// during a callback does not change the dictionary while it is being iterated.
				removedAudioSignalSinks.Add( sinkKey );
			}
		}

		public string[] GetDeviceNames()
		{
			return UnityEngine.Microphone.devices;
		}

		public void Initialize()
		{
			// This starts at -1 so that the first successful InitMicrophone leaves it at 0.
			InitializationCount = -1;
			PlaybackAudioSpeed = 1.0;
			RecordingBufferLengthSeconds = 1; // 1 sec length for circular buffer

			mPopupReceiversCount++;
			if ( mPopupReceiversCount > 1 )
				Debug.LogError( "Creating more than one MicSignalFeeder, required singleton pattern" );

			if ( HasDevices() )
			{
				// if one or more devices available, select first one
				recordingDevice = GetDeviceNames()[0];
				
				InitMicrophone();
			}
		}

		void OnDestroy()
		{
			StopRecording();
			mPopupReceiversCount--;
		}
		
		public bool SetDevice( string deviceName )
		{
			// check if device is available
			bool deviceFound = false;
			string[] devices = GetDeviceNames();
			if ( devices != null )
			{
				foreach ( string dev in devices )
				{
					if ( deviceName == dev )
					{
						deviceFound = true;
						break;
					}
				}
			}

			if ( !deviceFound )
			{
				Debug.LogWarning( "Trying to set recording device to " + deviceName + " but could not find it in current devices. Doing nothing" );
				return false; // if device has disappeared after check earlier, do nothing
			}

			recordingDevice = deviceName;
			InitMicrophone();
			return true;
		}
		
		public string GetSelectedDevice()
		{
			return recordingDevice;
		}

		// private methods

		void InitMicrophone()
		{
			Debug.Log( "Available microphone devices: " + string.Join(", ", GetDeviceNames()) + ", count = " + GetDeviceNames().Length );
			if ( !HasDevices() )
				Debug.LogWarning( "Microphone.devices.Length == 0, no microphone." );
			else if ( recordingDevice == null )
				Debug.LogWarning( "No recording device selected for microphone" );
			else
			{
				int minFreq = 44100, maxFreq = samplingRate;
				UnityEngine.Microphone.GetDeviceCaps(recordingDevice, out minFreq, out maxFreq);
				if(minFreq == 0 && maxFreq == 0)
				{
					// Unity reports 0/0 caps when any rate is supported. The ceiling is then
					// treated as 48000.
					maxFreq = 48000;
				}
				samplingRate = AudioSettings.outputSampleRate;
				// High output rates are halved when the device allows it. For example, 48000
				// becomes 24000 if minFreq is 24000 or less. The result is then clamped to
				// [minFreq, maxFreq].
				if (samplingRate > 40000 && minFreq <= samplingRate / 2) 
				{
					samplingRate /= 2;
				}
				if (samplingRate > maxFreq) 
				{
					samplingRate = maxFreq;
				}
				if (samplingRate < minFreq)
				{
					samplingRate = minFreq;
				}

				// At 20 ms per chunk, 24000 Hz gives 480 samples and 44100 Hz gives 882.
				audioChunkSzSamples = Mathf.RoundToInt( (float)samplingRate * audioChunkSzSec );

				audioChunkBuffer = new float[audioChunkSzSamples];
				// This scratch buffer holds one chunk-sized read from the ring tail or head. It is
				// used only when a chunk spans the wrap point.
				audioCircBuffer = new float[audioChunkSzSamples];
				recordingAudioTimeSeconds = 0;
				
				InitializationCount++;
				Debug.Log( "Recording sampling rate set to " + samplingRate + ", audio engine output sampling rate " + AudioSettings.outputSampleRate + ", audioChunkSzSamples: " + audioChunkSzSamples + ", initialization count " + InitializationCount );
			}
		}

		void Update()
		{
			SendRecordedSamples();
		}

		void SendRecordedSamples()
		{
			// remove any removed sinks from the dictionary
			foreach ( string key in removedAudioSignalSinks )
				audioSignalSinks.Remove( key );
			// Sinks are removed before any chunk is sent, and also while capture is stopped, so a
			// removed sink never gets further data and its key can be added again.
			removedAudioSignalSinks.Clear();

			if ( !MicrophoneBridge.IsCapturing() )
				return;

			int bufferLenSamps = MicrophoneBridge.GetBufferLength();
			var pos = MicrophoneBridge.GetRecordPosition();
			
			// The distance is taken modulo the ring length to handle wrap-around. With a ring of
			// 16000, pos 100 and processingPos 15900, this gives 200 unsent samples.
			int startToEndLen = (pos - processingPos + bufferLenSamps) % bufferLenSamps; // how much we don't "feed" yet
			int lastToEndLen = (pos - lastPos + bufferLenSamps) % bufferLenSamps; // fundamentally, each frame we get "jump" of samples into native buffer

			if ( lastToEndLen > 0 )
			{
				// update timing
				lastPos = pos;
				recordingDateTime = System.DateTime.Now;
				
				// DateTime ticks are 100 ns, so 10^7 ticks make one second.
				double currentOSTimeSpan = recordingDateTime.Ticks / 10000000.0; // convert ticks to seconds

				// the actual increment in recording audio init timestamp, which is slightly different from reported recording datatime
				double recordingAudioTimeSeconds_1 = recordingAudioTimeSeconds + ((double)lastToEndLen / (double)samplingRate * PlaybackAudioSpeed);

				// consider drift if more than 15 ms
				if ( currentOSTimeSpan > recordingAudioTimeSeconds_1 + 0.015 )
				{
					// This counts consecutive updates where the wall clock runs more than 15 ms
					// ahead of the audio clock.
					sensitivityUpBackToNormalFrames++;
				}
				else
				{
					sensitivityUpBackToNormalFrames = 0;
				}
				
				// reset sync on persistent 100ms drift
				if ( sensitivityUpBackToNormalFrames > 20 ||
				    ( currentOSTimeSpan > recordingAudioTimeSeconds_1 + 0.1 ) )
				{
					recordingAudioTimeSeconds = 0;
				}
				
				// The audio clock is never allowed to run ahead of the wall clock. A zero value
				// also means it is re-anchored.
				if ( currentOSTimeSpan < recordingAudioTimeSeconds_1 || recordingAudioTimeSeconds == 0 )
				{
					recordingAudioTimeSeconds = currentOSTimeSpan;
				}
				else
				{
					recordingAudioTimeSeconds = recordingAudioTimeSeconds_1;
				}
			}

			// Only whole chunks are sent. Any remainder under audioChunkSzSamples waits for the
			// next Update.
			while ( startToEndLen >= audioChunkSzSamples )
			{
				if ( processingPos + audioChunkSzSamples <= bufferLenSamps ) // if the next processing area is "before" end of synthetic native ringbuffer, i.e. no splitting
				{
					MicrophoneBridge.GetBufferAtOffset( audioChunkBuffer, processingPos );
				}
				else // circular buffer "overrun", must copy in two parts
				{
					int firstCopyLen = bufferLenSamps - processingPos;
					int secondCopyLen = audioChunkSzSamples - firstCopyLen;

					// first get the whole recent buffer to a side
					MicrophoneBridge.GetBufferAtOffset( audioCircBuffer, bufferLenSamps - audioCircBuffer.Length );

					int dstOffset = 0;

					// copy the end of circular buffer to destination first
					Array.Copy( audioCircBuffer, audioCircBuffer.Length - firstCopyLen, audioChunkBuffer, 0, firstCopyLen );
					dstOffset = firstCopyLen;
					// get the beginning of circular buffer
					MicrophoneBridge.GetBufferAtOffset( audioCircBuffer, 0 );
					Array.Copy ( audioCircBuffer, 0, audioChunkBuffer, dstOffset, secondCopyLen );
				}

				// The timestamp marks the end of this chunk. It is counted back from the latest
				// audio time by the samples still queued after it, scaled by PlaybackAudioSpeed.
				double bufferProcessingTime = recordingAudioTimeSeconds - ((double)(startToEndLen - audioChunkSzSamples) / (double)samplingRate * PlaybackAudioSpeed);

				// feed the buffer to all receivers
				if ( audioSignalSinks != null )
				{
					Dictionary<string, AudioSignalSink>.ValueCollection sinks = audioSignalSinks.Values;
					foreach ( AudioSignalSink recvr in sinks )
						recvr( audioChunkBuffer, audioChunkBuffer.Length, 1 /* numChannels */, bufferProcessingTime);
				}

				// iterate loop
				processingPos = (processingPos + audioChunkSzSamples) % bufferLenSamps;
				numAudioChunksReceived++;
				startToEndLen = (pos - processingPos + bufferLenSamps) % bufferLenSamps;
			}
		}

		// figure out if still existing, as device can be unplugged anytime
		// if not, return first
		void ValidateCurrentDevice()
		{
			string[] names = GetDeviceNames();

			bool deviceStillExists = false;
			for ( int i = 0; i < names.Length; ++i )
			{
				if ( names[i] == recordingDevice )
				{
					deviceStillExists = true;
					break;
				}
			}

			// if device has disappeared after check earlier, select null or first in array
			if ( !deviceStillExists )
			{
				// If the device has gone, this falls back to the first device, or to null if there
				// are none.
				recordingDevice = null;
				if ( names.Length > 0 )
					recordingDevice = names[0];
			}
		}
		
		public bool StartRecording()
		{
			ValidateCurrentDevice();

			processingPos = 0;
			numAudioChunksReceived = 0;

			bool stereoRecordingMode = true;

			// The native recorder is always started in stereo mode, with the rate chosen in
			// InitMicrophone.
			MicrophoneBridge.Start( stereoRecordingMode, RecordingBufferLengthSeconds, samplingRate );

			// check that it actually started (could fail because no permission)
			bool isRecording = MicrophoneBridge.IsCapturing();
			Debug.Log( "Starting recording with device = \"" + recordingDevice + "\", recording buffer length (s) = " + RecordingBufferLengthSeconds + ", sampling rate = " + samplingRate + ", rec position samples = " + UnityEngine.Microphone.GetPosition(recordingDevice) + ", success = " + isRecording );
			return isRecording;
		}

		public bool HasDevices()
		{
			string[] devices = GetDeviceNames();
			return devices != null && devices.Length > 0;
		}
		
		public bool IsRecording()
		{
			return MicrophoneBridge.IsCapturing();
		}
		
		public void StopRecording()
		{
			Debug.Log( "Stop recording with device \"" + recordingDevice + "\"" );
			MicrophoneBridge.EndSession();
		}
	}
}
