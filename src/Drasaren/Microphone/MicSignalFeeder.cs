using UnityEngine;

namespace Drasaren.Microphone {
	/// <summary>
	/// Mic signal feeder.
	/// Provides unperturbed recorded microphone data using Unity's built-in functionality.
	/// Can handle multiple input devices.
	/// Limitations: assumes the the desired sampling rate is high (~44.1 kHz or similar) so that buffer wrap does not occur too often.
	/// the feeder merely feeds the signal. Source should be then added as an audio signal sink
	/// </summary>
	public class MicSignalFeeder : MonoBehaviour {
			
		/// <summary>
		/// Audio chunk size in seconds (duration of the audio packet to send). Chunk size is always the same, modify here
		/// </summary>
		public float audioChunkSzSec = 0.02f; // 20 ms chunks

		/// <summary>
		/// Audio chunk size in samples, derived from shunk size in seconds and sampling rate
		/// </summary>
		public int audioChunkSzSamples;

		/// <summary>
		/// Gets the number of times the initialization (SetRecordingSamplingRate) mehtod was called
		/// </summary>
		/// <value>The initialization count.</value>
		public int InitializationCount { get; private set; }

		/// <summary>
		/// Starts the recording.
		/// </summary>
		/// <returns><c>true</c>, if recording started successfully<c>false</c> otherwise.</returns>
		public bool StartRecording() {
			// Refreshes the device list first, so a device unplugged since the last call is
			// replaced by the first available one, or null if there is none.
			SanitizePlatformDependentState();
			if ((recordingDeviceName != null) && (audioChunk == null)) {
				SetRecordingSamplingRate();
			}
			// A new recording starts at clip position zero, so the read cursor and counters are
			// reset to match.
			audioReadPosition = 0;
			numReadsSuccessful = 0;
			numFramesRecordingButNoData = 0;
			// reset 
			DestroyRecordingClip();
			if (recordingDeviceName == null) {
				Debug.Log("Recording device name is null, may not start recording.");
				return false;
			}
			bool loop = true;
			// The clip loops over RecordingBufferLengthSeconds, so ProcessInput must keep up
			// within that window or unread samples get overwritten.
			recordingClip = UnityEngine.Microphone.Start(recordingDeviceName, loop, RecordingBufferLengthSeconds, SamplingRate);
			bool success = (recordingClip != null);
			if (Debug.isDebugBuild) {
				Debug.Log("Starting recording with device = \"" + recordingDeviceName + "\", recording buffer length (s) = " + RecordingBufferLengthSeconds + ", sampling rate = " + SamplingRate + ", success = " + success + ", UseWrappingAudioBufferRead = " + UseWrappingAudioBufferRead);
			}
			return success;
		}



		/// <summary>
		/// Indicated wheather recording could be started and the microphone devices are available in the future.
		/// May return false if the app is running in the background
		/// </summary>
		/// <returns><c>true</c> if this instance is capable of recording; otherwise, <c>false</c>.</returns>
		public bool HasDevices() {
			string[] recordingDevices = GetDeviceNames();
			return (recordingDevices != null) && (recordingDevices.Length > 0);
		}

		/// <summary>
		/// Stops the recording.
		/// </summary>
		public void StopRecording() {
			SanitizePlatformDependentState();
			// reset 
			if (recordingDeviceName != null) {
				if (Debug.isDebugBuild) {
					Debug.Log("Stop recording with device \"" +recordingDeviceName+"\"");
				}
				UnityEngine.Microphone.End(recordingDeviceName);
			}
			DestroyRecordingClip();
			numFramesRecordingButNoData = 0;
		}

		/// <summary>
		/// Indicates if the feeder is currently recording.
		/// When using multiple devices, it only indicates wheather the *current* device is recording
		/// </summary>
		/// <returns><c>true</c> if this instance is recording; otherwise, <c>false</c>.</returns>
		public bool IsRecording() {
			if (recordingDeviceName == null) {
				return false;
			}
			bool isRec = UnityEngine.Microphone.IsRecording(recordingDeviceName);
			return isRec;
		}

		/// <summary>
		/// Indicates if the recording device pointer has been set.
		/// </summary>
		/// <returns><c>true</c> if this instance has recording device pointer; otherwise, <c>false</c>.</returns>
		public bool HasClip() {
			return recordingClip != null;
		}

		// For each created MicSignalFeeder object, recording clip must be destroyed and recreated
		// Otherwise, with multiple devices mayt be glitchy
		private void DestroyRecordingClip() {
			if (recordingClip != null) {
				UnityEngine.Object.DestroyImmediate(recordingClip, false);
			}
			recordingClip = null;
		}


		private void Awake() {
			UseWrappingAudioBufferRead = true;
			// Starts at -1, so the SetRecordingSamplingRate call in Awake brings it to 0.
			InitializationCount = -1;
			RecordingBufferLengthSeconds = 1;

			RefreshDevices();

			// The count is static and shared by all feeders; it is only reported on, and a second
			// instance is still created.
			feederInstanceCount++;
			if (feederInstanceCount > 1) {
				Debug.LogError("Creating more than one MicSignalFeeder, required singleton pattern");
			}

			if (HasDevices()) {
				// Defaults to the first enumerated device; SetDevice can change it later.
				recordingDeviceName = GetDeviceNames()[0]; // note: recordingDeviceName may not be set
				SetRecordingSamplingRate();
			}
		}


		private void OnDestroy() {
			// Ends the microphone before the instance count drops, so a destroyed feeder never
			// leaves a device running.
			StopRecording();
			feederInstanceCount--;
		}


		/// <summary>
		/// Set the name of the currently active input device 
		/// </summary>
		/// <returns>The requested recording device name.</returns>
		/// <param name="deviceName">Device name.</param>
		public bool SetDevice(string deviceName) {
			bool success = false;
			string[] recordingDevices = GetDeviceNames();
			if (recordingDevices != null) {
				foreach (string device in recordingDevices) {
					if (deviceName == device) {
						success = true;
						break;
					}
				}
			}
			if (!success) {
				Debug.Log("Trying to set recording device to " + deviceName + " but could not find it in current devices. Doing nothing");
				return false;
			}

			// Returning early keeps the sampling rate and latency estimator untouched when the
			// device is unchanged.
			if (recordingDeviceName == deviceName) {
				Debug.Log("Already set requested " + deviceName + ", no need to change microphone device.");
				return true;
			}

			recordingDeviceName = deviceName;
			// The new device can report different capabilities, so the rate and chunk size are
			// derived again before latency is re-estimated.
			SetRecordingSamplingRate();
			LatencyEstimator.NotifyCriticalChange();
			return true;
		}



		/// <summary>
		/// Gets the name of the currently active input device
		/// </summary>
		/// <returns>The recording device name.</returns>
		public string GetDeviceName() {
			return recordingDeviceName;
		}
			

		// Set sampling Hz for recording and output.
		// Called when:
		// 1) at Awake()
		// 2) at recording device change
		// 3) at StartRecording, when a device came after an Awake that found none
		private void SetRecordingSamplingRate() {
			Debug.Log("Available microphone devices: " + string.Join(", ", GetDeviceNames()) + ", count = " + GetDeviceNames().Length);

			if (!HasDevices()) {
				Debug.LogWarning("Microphone.devices.Length == 0, no microphone.");
				return;
			}
			if(recordingDeviceName == null) {
				Debug.Log("No recording device selected for microphone");
				return;
			}
			int sampleRateMin = DEFAULT_SAMPLE_RATE_HZ;
			int sampleRateMax = DEFAULT_SAMPLE_RATE_HZ;
			UnityEngine.Microphone.GetDeviceCaps(recordingDeviceName, out sampleRateMin, out sampleRateMax);
			// GetDeviceCaps reports 0 for both values when any rate is supported; the maximum is
			// then taken as 48000 so the clamps below still work.
			if ((sampleRateMin == 0) && (sampleRateMax == 0)) {
				sampleRateMax = 48000;
			}

			SamplingRate = AudioSettings.outputSampleRate;
			// For example, an output rate of 48000 becomes 24000 when the device minimum is 24000
			// or lower.
			if ((SamplingRate > 45000) && (sampleRateMin <= SamplingRate / 2)){// small hack for mobiles, prefer 24kHz in this case 
				SamplingRate = SamplingRate / 2;
			}
			if (SamplingRate > sampleRateMax) {
				if (Debug.isDebugBuild) {
					Debug.LogWarning("Desired sampling rate " + SamplingRate + " greater than maximum "+ sampleRateMax);
				}
				SamplingRate = sampleRateMax;
			}
			if (SamplingRate < sampleRateMin) {
				if (Debug.isDebugBuild) {
					Debug.LogWarning("Desired sampling rate " + SamplingRate + " smaller than minimum " + sampleRateMin);
				}
				SamplingRate = sampleRateMin;
			}

			Debug.Log("Reported range of possible sampling rates: " + sampleRateMin + "-" + sampleRateMax + " Hz");

			// Quick fix to make it work on Android.
			// In the combination Android+Headset+Unity engine sampling rate=24k we get *very* distorted audio
			SamplingRate = 44100;
			Debug.Log("Android: Forced recording sampling rate to " + SamplingRate);

			// Sampling interval is the duration of one sample
			samplingInterval = 1.0 / SamplingRate;

			// At 44100 Hz and 0.02 s, this gives 882 samples per chunk.
			audioChunkSzSamples = Mathf.RoundToInt(SamplingRate * audioChunkSzSec);
			audioChunk = new float[audioChunkSzSamples];
			// Timestamps restart from zero, so the first packet after a rate change resyncs to
			// wall-clock time.
			audioNextBackfillTimestamp = 0.0;

			InitializationCount++;
			if (Debug.isDebugBuild) {
				Debug.Log("Recording sampling rate set to " + SamplingRate + ", audio engine output sampling rate " + AudioSettings.outputSampleRate + ", audioChunkSzSamples: " + audioChunkSzSamples + ", initialization count " + InitializationCount);
			}
		}

		public void RefreshDevices() {
			PossibleRecordingDevices = UnityEngine.Microphone.devices;
		}

		public string[] GetDeviceNames() {
			return PossibleRecordingDevices;
		}

		// Update is called once per frame
		void Update () {
			// Removals are deferred to here so that a sink calling RemoveSink from inside its
			// callback does not change the list while ProcessInput iterates over it.
			if (audioSignalSinks != null && audioSignalSinksToBeRemoved != null && audioSignalSinksToBeRemoved.Count > 0) {
				for (int i = 0 ; i != audioSignalSinksToBeRemoved.Count ; i++) {
					audioSignalSinks.Remove(audioSignalSinksToBeRemoved[i]);
				}
				audioSignalSinksToBeRemoved.Clear();
			}
			ProcessInput();
			return;
		}


		// Make sure data in initialized if our current 
		private void SanitizePlatformDependentState() {

			// The device list is cached and re-read only here and in Awake, so callers of
			// GetDeviceNames see the snapshot from the last refresh.
			RefreshDevices();

			string[] devices = GetDeviceNames();
			bool foundThisDevice = false;
			if (devices != null) {
				for (int i = 0 ; i < devices.Length ; i++) {
					if (devices[i] == recordingDeviceName) {
						foundThisDevice = true;
						break;
					}
				}
			}
			if (!foundThisDevice) {
				recordingDeviceName = null;
				if ((devices != null) && (devices.Length > 0)) {
					recordingDeviceName = devices[0];
				}
			}
		}


		/// <summary>
		/// Process the microphone input. Feed to the audio signal sinks
		/// </summary>
		private void ProcessInput() {
			if (recordingDeviceName == null) {
				return;
			}
			if (audioChunk == null) {
				return;
			}
			// has data become available?
			if (recordingClip == null) {
				return;
			}
			int clipLength = recordingClip.samples;
			int clipPosition = UnityEngine.Microphone.GetPosition(recordingDeviceName);
			// Samples between the read cursor and the mic write head, modulo the looping clip
			// length. For example, clip 44100, position 100 and read position 44000 give 200.
			int dataAvailableToRead = (clipPosition - audioReadPosition + clipLength) % clipLength;
			// Samples that arrived since the previous frame; this measures new arrival for
			// timestamping, not what is still unread.
			int dataReadDuringProcessing = (clipPosition - audioWritePosition + clipLength) % clipLength;

			// we have available samples
			if (dataReadDuringProcessing > 0) {
				// cache current write pos
				audioWritePosition = clipPosition;
				// timestamp arrival time of packet
				System.DateTime now = System.DateTime.Now;
				// DateTime ticks are 100 ns, so the result is wall-clock seconds, not Unity's
				// Time.
				double unityTimestamp = now.Ticks * PerSecondsInTick;
				// the expeceted timestamp of this packet is the data read until current processing time
				double expectedTimestamp = audioNextBackfillTimestamp + dataReadDuringProcessing * samplingInterval;

				// if the data is too old, that may mean the recording had been stopped and started again
				// so increment the counter
				if (unityTimestamp > expectedTimestamp + MAX_TIMESTAMP_ERROR_S) {
					numStampsTooOld++;
				} else {
					numStampsTooOld = 0;
				}

				// if we are in sync, backfill the audio packet timestamp
				// otherwise must have experienced some delay, take time now minus duration of the audio packet arrival as the new timestamp
				// if data has been too old for too many packets, prefer to trust Unity's timeline
				if (unityTimestamp < expectedTimestamp || unityTimestamp > expectedTimestamp + RESYNC_DELAY_BACKWARD_S) {
					audioNextBackfillTimestamp = unityTimestamp;
				} else if (numStampsTooOld > NUM_PACKETS_TILL_RESYNC) {
					audioNextBackfillTimestamp = expectedTimestamp + AUDIO_PACKET_ARRIVAL_SLOP_S;
				} else {
					audioNextBackfillTimestamp = expectedTimestamp;
				}
				numFramesRecordingButNoData = 0;
			} else {
				numFramesRecordingButNoData++;
			}

			bool haveNewData = false;
			int numReadsNow = 0;
			// give away all data we can
			while (dataAvailableToRead >= audioChunkSzSamples && (numReadsNow < 2 || numReadsNow * audioChunkSzSamples * samplingInterval <= Time.smoothDeltaTime)) {
				haveNewData = true;
				// read from recording clip into audioChunk
				if (UseWrappingAudioBufferRead || (audioReadPosition + audioChunkSzSamples <= clipLength)) {
					recordingClip.GetData(audioChunk, audioReadPosition);
				} else {
					// got to wrap recording buffer
					if (temporaryAudioDataBuffer == null) {
						temporaryAudioDataBuffer = new float[audioChunkSzSamples];
					}
					// compute parts in temporary storage, to be later copied
					int part2Length = clipLength - audioReadPosition;
					int totalSecondPartLength = audioChunkSzSamples - part2Length;
					// Reads the last chunk-length samples of the clip, then copies only the
					// part2Length tail. The start of the clip is then read to supply the
					// remainder.
					recordingClip.GetData(temporaryAudioDataBuffer, clipLength - temporaryAudioDataBuffer.Length);
					int tgtp = 0;
					System.Array.Copy(temporaryAudioDataBuffer, temporaryAudioDataBuffer.Length - part2Length, audioChunk, 0, part2Length);
					tgtp = part2Length;
					recordingClip.GetData(temporaryAudioDataBuffer, 0);
					System.Array.Copy(temporaryAudioDataBuffer, 0, audioChunk, tgtp, totalSecondPartLength);
				}
				if (!haveNewData) {
					return;
				}
				// place in audio engine events queue
				// correct the timestamp for multiple chunks in the same packet
				double timeStamp = (audioNextBackfillTimestamp - (dataAvailableToRead - audioChunkSzSamples) * samplingInterval);
				if (audioSignalSinks != null) {
					for (int i = 0 ; i != audioSignalSinks.Count ; i++) {
						// The same audioChunk array is reused for every sink and every chunk, so a
						// sink must copy the data to keep it beyond the call.
						audioSignalSinks[i](audioChunk, audioChunk.Length, 1, timeStamp);	
					}
				}
					
							
				// Advances by whole chunks only; a remainder smaller than one chunk waits for the
				// next frame.
				audioReadPosition = (audioReadPosition + audioChunkSzSamples) % clipLength;
				numReadsSuccessful++;
				numReadsNow++;
				dataAvailableToRead = (clipPosition - audioReadPosition + clipLength) % clipLength;

			}
			return;
		}


		/// <summary>
		/// Add an audio signal sink to the feeder
		/// </summary>
		/// <param name="sink">Sink</param>
		public void AddSink(AudioSignalSink sink) {
			if (audioSignalSinks == null) {
				audioSignalSinks = new System.Collections.Generic.List<AudioSignalSink>();
			}
			if (Debug.isDebugBuild) {
				Debug.Log("Adding audio signal sink: " + sink);
			}
			audioSignalSinks.Add(sink);
		}

		/// <summary>
		/// Remove the audio signal sink from the feeder.
		/// </summary>
		/// <param name="sink">Sink.</param>
		public void RemoveSink(AudioSignalSink sink) {
			if (audioSignalSinks != null) {
				if (Debug.isDebugBuild) {
					Debug.Log("Removing audio signal sink: " + sink);
				}
				if (audioSignalSinksToBeRemoved == null) {
					audioSignalSinksToBeRemoved = new System.Collections.Generic.List<AudioSignalSink>();
				}
				// The sink stays active until the next Update applies the removal.
				audioSignalSinksToBeRemoved.Add(sink);
			}
		}

		/// <summary>
		/// Gets the number of audio signal sinks
		/// </summary>
		/// <returns>The signal sink count.</returns>
		public int GetSinkCount() {
			if (audioSignalSinks != null) {
				return audioSignalSinks.Count;
			}
			// -1 means no sink was ever added, as distinct from 0 when all sinks have been
			// removed.
			return -1;
		}



		/// <summary>
		/// Gets the sampling rate.
		/// </summary>
		/// <returns>The recording sampling rate.</returns>
		public int GetSamplingRate() {
			return SamplingRate;
		}

		/// <summary>
		/// Gets or sets the duration of the recording buffer loop, seconds (int).
		/// </summary>
		/// <value>The length of the recording buffer s in seconds</value>
		public int RecordingBufferLengthSeconds { get; set; }

		/// <summary>
		/// Specifies whether buffer wrap should be handled explictly in MicSignalFeeder (before calling client processing methods)
		/// or delegated to Unity recordingClip.GetData(), which handles buffer wrap automatically.
		/// </summary>
		/// <value><c>true</c> if use wrapping audio buffer read; otherwise, <c>false</c>.</value>
		public bool UseWrappingAudioBufferRead { get; set; }


		/// <summary>
		/// Audio signal sink delegate and method to add new sinks
		/// </summary>
		public delegate void AudioSignalSink(float[] signal, int numSamples, int numChannels, double timeStamp);

		private const double PerSecondsInTick = 0.0000001; // duration of one DateTime tick in seconds
		private const int DEFAULT_SAMPLE_RATE_HZ = 44100;
		private const double MAX_TIMESTAMP_ERROR_S = 0.015;
		private const double RESYNC_DELAY_BACKWARD_S = 0.1;
		private const int NUM_PACKETS_TILL_RESYNC = 20;
		private const double AUDIO_PACKET_ARRIVAL_SLOP_S = 0.001;
		private string recordingDeviceName = null;
		private string[] PossibleRecordingDevices = null;
		private AudioClip recordingClip = null;
		private int audioWritePosition;
		private int audioReadPosition;
		private int numReadsSuccessful;
		private double audioNextBackfillTimestamp;
		private int numStampsTooOld;
		private float[] audioChunk;
		private float[] temporaryAudioDataBuffer;

		public int numFramesRecordingButNoData = 0;
		private System.Collections.Generic.List<AudioSignalSink> audioSignalSinks = null;
		private static int feederInstanceCount = 0;
		private System.Collections.Generic.List<AudioSignalSink> audioSignalSinksToBeRemoved = null;

		/// <summary>
		/// The sampling rate is kept as an int; samplingInterval must be kept in step with it
		/// whenever it changes.
		/// </summary>
		private int SamplingRate = DEFAULT_SAMPLE_RATE_HZ;
		private double samplingInterval = 1.0 / DEFAULT_SAMPLE_RATE_HZ; // in seconds
	}
}
