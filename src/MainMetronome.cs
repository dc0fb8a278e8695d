/*
 * Runs the metronome screen. It restores the saved time signature and tempo, starts and stops
 * beats through audioBeatTimer and audioSourceMetronome, and flashes lights on each beat the
 * source announces. Tempo comes from the dial through SetBPM, from the plus and minus buttons, or
 * from tap tempo, and each path updates the display, the source's tempoBPM and the dial rotation.
 * Time signatures are rows of keys, chosen by index through ChangeKey, which also listens to the
 * settings menu event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainMetronome : SingletonBehaviour<MainMetronome>
{
	const int MaxBpm = 240;
	const int MinBpm = 30;

	public AudioBeatTimer audioBeatTimer;
	public AudioSourceMetronome audioSourceMetronome;
	
	public Text displayBpm;
	public Text metronomeKey;
	public Image playButtonImage;
	public Transform rotatorButton;

	public Image [] lightSmall;
	public Image [] smallLights;

	int currentStep;
	int bpm = 120;
	int steps = 4;

	bool isPlaying;

	Color32 greenColor = new Color32(128,201,0,255);
	Color32 whiteColor = new Color32(200,200,200,255);

	Color32 disabledRotatorColor = new Color32(39, 39, 39,255);
	Color32 disabledDotColor = new Color32(120, 120, 120,255);

	List<float> prevTime;
	float deltaTap;
	float delayOfAudio;

	/// <summary>
	/// Rows are numerator and denominator pairs, and currentKey indexes them, so a key index must
	/// be 0 to 10; row 0 is 1/4.
	/// </summary>
	public int [,] keys = new int [,]{{1,4}, {2,4}, {3,4}, {4,4}, {5,4}, {7,4}, {5,8}, {6,8}, {7,8}, {9,8}, {12,8}};

	public int currentKey{ get; set;}

	void Awake()
	{
		RegisterSingleton();
		MetronomeSettings.OnMetronomeSettingsPressed += ChangeKey;
	}
	void OnDestroy()
	{
		MetronomeSettings.OnMetronomeSettingsPressed -= ChangeKey;
		UnregisterSingleton();
	}
	void Start()
	{
		int buffSize;
		int buffSizeNumBuffs;
		AudioSettings.GetDSPBufferSize(out buffSize, out buffSizeNumBuffs);
		// Output latency in seconds from the DSP buffers, for example 1024 samples × 4 buffers /
		// 48000 Hz ≈ 0.085 s; Play adds it to each beat's wait.
		delayOfAudio = (buffSize * buffSizeNumBuffs) / (AudioSettings.outputSampleRate*1.0f);

		prevTime = new List<float>();
		currentKey = 0;

		// Looks up the saved rhythm among the rows; with no match the key stays at row 0, 1/4.
		for(int i = 0; i < keys.GetLength(0); i++){
			if(keys[i,0] == SingletonBehaviour<GuitarTunaSettings>.Instance.metronomeRhythm[0] && keys[i,1] == SingletonBehaviour<GuitarTunaSettings>.Instance.metronomeRhythm[1]){
				currentKey = i;
				break;
			}else if(i == keys.GetLength(0) -1){
				currentKey = 0;	
			}
		}

		steps = keys[currentKey,0];
		int denominator = keys[currentKey,1];

		metronomeKey.text = steps + "/" + denominator;

		audioSourceMetronome.timeSignatureNumerator = steps;
		audioSourceMetronome.timeSignatureDenominator = denominator;

		bpm = SingletonBehaviour<GuitarTunaSettings>.Instance.metronomeBPM;

		if(bpm > MaxBpm || bpm < MinBpm)
		    bpm = 120;
		
		SetBPM(bpm, BPM2Angle());

		displayBpm.text = bpm.ToString();
		audioSourceMetronome.tempoBPM = bpm;

		ChangeRotationOfButton(BPM2Angle());

		CreateSmallLights();
			
			lightSmall[0].color = disabledRotatorColor;
			lightSmall[1].color = disabledRotatorColor;
			lightSmall[2].color = disabledRotatorColor;
			lightSmall[3].color = disabledRotatorColor;
	}
	void OnEnable()
	{
		audioSourceMetronome.OnNextBeatWillPlay += Beat;
		// Enabling always starts stopped, with the lights and step reset.
		StopSound();
	}
	void OnDisable()
	{
		audioSourceMetronome.OnNextBeatWillPlay -= Beat;
		prevTime.Clear();
		audioBeatTimer.doPlay = false;
	}
	public void PlaySound()
	{
		if(!isPlaying)
		{
			isPlaying = true;
			playButtonImage.color = greenColor;

			prevTime.Clear();

			audioBeatTimer.SetCurrentBeat(audioBeatTimer.LoopLengthInBeats - 0.1);
			audioBeatTimer.ResetDSPTimer();
			audioSourceMetronome.ResetBeats();
			audioBeatTimer.doPlay = true;

		}else{
			StopSound();
		}
	}
	public void StopSound()
	{
		isPlaying = false;
		playButtonImage.color = Color.white;

		audioBeatTimer.doPlay = false;
		StopAllCoroutines();

		DisableColors();
		currentStep = 0;
	}
	void Beat(int id, double time)
	{
		StartCoroutine(Play(id, time));
	}
	/// <summary>
	/// Waits the announced time plus the audio latency, then flashes green for beat 0 and white for
	/// any other beat, each for 0.075 s in ShowLight.
	/// </summary>
	IEnumerator Play(int id, double time)
	{
		yield return new WaitForSeconds((float)time + delayOfAudio);
		currentStep = id;

		if(id != 0){
			StartCoroutine(ShowLight(false));
		}else{
			StartCoroutine(ShowLight(true));
		}
	}
	
	public void IncreaseBPM()
	{
		if(bpm < MaxBpm){
			bpm++;
			SetBPM(bpm, BPM2Angle());
		}
	}
	public void DecreaseBPM()
	{
		if(bpm > MinBpm){
			bpm--;
			SetBPM(bpm, BPM2Angle());
		}
	}
	public void SetBPM(int newBpm, int angle)
	{
		// Clearing the tap history means a dial or button change starts tap averaging afresh.
		prevTime.Clear();

		bpm = newBpm;
		GuitarTunaSettings.SaveInt("BPM", bpm);
		displayBpm.text = bpm.ToString();
        audioSourceMetronome.tempoBPM = bpm;
		
		ChangeRotationOfButton(angle);
	}
	/// <summary>
	/// Dial angle for the current tempo, linear in bpm: 120 gives -180 - 68 = -248, 30 gives -113
	/// and 240 gives -428. Odd tempos truncate, so 121 gives -249.
	/// </summary>
	int BPM2Angle()
	{
		return  (int)(bpm * -1.5f) - 68;
	}
	public void TapPressed()
	{
		if(isPlaying)
		{
			StopSound();
		}

		// Keeps at most four tap times, hence up to three intervals.
		if(prevTime.Count > 3){
			prevTime.RemoveAt(0);
		}

		deltaTap = 0;

		prevTime.Add(Time.time);

		List<float> deltaTime = new List<float>();

		if(prevTime.Count > 1)
		{
			for(int i = 1; i < prevTime.Count; i++)
			{
				deltaTime.Add(prevTime[i] - prevTime[i-1]);
			}

			// Each step halves the gap to the next interval, so three intervals d0, d1, d2 give
			// d0/4 + d1/4 + d2/2, weighting recent taps most, and two give their average. A lone
			// tap leaves deltaTap at 0 and changes nothing.
			for(int i = 1; i < deltaTime.Count; i++)
			{		
				if(deltaTap == 0){
					float distance = deltaTime[i-1] - deltaTime[i];
					deltaTap = deltaTime[i] + (distance * 0.5f);
				}else if(deltaTap != 0){
					float distance = deltaTap - deltaTime[i];
					deltaTap = deltaTap + (distance * -0.5f);
				}
			}

			if(deltaTime.Count == 1){
				deltaTap = deltaTime[0];
			}

		}
		deltaTime.Clear();

		if(deltaTap != 0)
		{
			// Converts the tap interval by the current denominator: taps 0.5 s apart give 120 in
			// x/4 and 60 in x/8, before clamping to 30–240.
			if(keys[currentKey,1] == 4){
				bpm = (int)(60f / deltaTap);
			}else if(keys[currentKey,1] == 8){
				bpm = (int)(60f / deltaTap * 0.5f);
			}else if(keys[currentKey,1] == 16){
				bpm = (int)(60f / deltaTap * 0.25f);
			}else if(keys[currentKey,1] == 32){
				bpm = (int)(60f / deltaTap * 0.125f);
			}else if(keys[currentKey,1] == 2){
				bpm = (int)(60f / deltaTap * 2);
			}

			if(bpm > MaxBpm){
				bpm = MaxBpm;
			}else if(bpm < MinBpm){
				bpm = MinBpm;
			}

			displayBpm.text = bpm.ToString();
			audioSourceMetronome.tempoBPM = bpm;
			ChangeRotationOfButton(BPM2Angle());
			// The tapped tempo is computed with the old denominator before the key is reset to row
			// 0. Row 0 keeps the tap history, because ChangeKey only clears it for other rows. The
			// tempo is saved, as SetBPM saves it.
			GuitarTunaSettings.SaveInt("BPM", bpm);
			ChangeKey(0);
		}
	}

	/// <summary>
	/// Raised by OpenSettings; being static, it lets subscribers listen without a reference to this
	/// instance.
	/// </summary>
	public static event MainMetronome_Callback OnOpenSettings;
	public void OpenSettings()
	{
		if(OnOpenSettings != null){
			OnOpenSettings();
		}
	}
	public void ChangeKey(int keyIndex)
	{
		currentKey = keyIndex;

		// Saves the row as "numerator,denominator", for example row 6 as "5,8".
		GuitarTunaSettings.SaveString("Metronome", keys[currentKey,0]+ "," +keys[currentKey,1]);

		if(currentKey != 0){
			prevTime.Clear();
		}

		steps = keys[currentKey,0];
		int denominator = keys[currentKey,1];

		metronomeKey.text = steps + "/" + denominator;

		audioSourceMetronome.timeSignatureNumerator = steps;
		audioSourceMetronome.timeSignatureDenominator = denominator;

		CreateSmallLights();
	}

	public void ChangeRotationOfButton(int angle)
	{
		rotatorButton.eulerAngles = new Vector3(180, 180, angle);
	}
	IEnumerator ShowLight(bool main)
	{
		if(main){
			lightSmall[0].color = greenColor;
			lightSmall[1].color = greenColor;
			lightSmall[2].color = greenColor;
			lightSmall[3].color = greenColor;

			smallLights[currentStep].color = greenColor;
		}else{
			lightSmall[0].color = whiteColor;
			lightSmall[1].color = whiteColor;
			lightSmall[2].color = whiteColor;
			lightSmall[3].color = whiteColor;

			smallLights[currentStep].color = whiteColor;
		}
		yield return new WaitForSeconds(0.075f);
		DisableColors();
	}
	/// <summary>
	/// Resets the four rim lights and the dots at currentStep and, when it is above 0, at
	/// currentStep - 1.
	/// </summary>
	void DisableColors()
	{
		lightSmall[0].color = disabledRotatorColor;
		lightSmall[1].color = disabledRotatorColor;
		lightSmall[2].color = disabledRotatorColor;
		lightSmall[3].color = disabledRotatorColor;

		if(currentStep == 0){
			smallLights[currentStep].color = disabledDotColor;
		}else{
			smallLights[currentStep].color = disabledDotColor;
			if(currentStep - 1 >= 0){
				smallLights[currentStep - 1].color = disabledDotColor;
			}
		}
	}
	/// <summary>
	/// Shows the first steps dots centered on x = 0, 100 apart up to 7 steps and 60 apart beyond.
	/// Four steps give -150, -50, 50 and 150, with dot 0 nudged 5 further left to -155.
	/// </summary>
	void CreateSmallLights()
	{
		for(int i = 0; i < smallLights.Length ; i++)  
		{        
			if(i >= steps)
			{
				smallLights[i].gameObject.SetActive(false);
			}else
			{
				smallLights[i].gameObject.SetActive(true);
				if(steps <= 7){
					smallLights[i].transform.localPosition = new Vector3((i * 100) - (steps * 0.5f * 100f) + 50f, 0,0);
				}else{
					smallLights[i].transform.localPosition = new Vector3((i * 60) - (steps * 0.5f * 60) + 30, 0,0);
				}

				if(i == 0){
					smallLights[i].transform.localPosition = new Vector3(smallLights[i].transform.localPosition.x - 5, 0,0);
				}
				smallLights[i].color = disabledDotColor;
			}
		}
	}

	public delegate void MainMetronome_Callback();
}
