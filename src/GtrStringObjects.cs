/*
 * Builds a row of string objects under this transform, spaced evenly along local z, and keeps
 * their tilt and vibration in step. SetStringCount rebuilds the row, records the end-to-end
 * distance, hands each string's GlowPlane renderer to the bar light setter and then raises
 * OnStringSpacingChanged. Awake places the row and creates six strings; Start then matches the
 * camera's current tilt and follows later tilt events. Update bobs each string whose vibration
 * flag PlayStringAnimation set.
 */
using UnityEngine;

/**
 * To be placed in a gameobject that will contain the guitar string objects
 * 
 * Instantiates the string objects from the treble and bass prototypes and
 * calculates the distance between them based on the string count
 */
public class GtrStringObjects : MonoBehaviour {
	
	public GameObject trebleStringPrototype;
	public GameObject bassStringPrototype;

	public delegate void GtrStringObjectsCallback();

	public event GtrStringObjectsCallback OnStringSpacingChanged;

	
	private GameObject[] gtrStringObjects;

	private float distanceBetweenStrings;

	private float distanceBetweenHighestAndLowestString;
	
	private int stringCount;


	private bool[] stringVibrationsEnabled;

	public float DistanceBetweenStrings
	{
		get
		{
			return distanceBetweenStrings;
		}
	}

	public int StringCount
	{
		get
		{
			return stringCount;
		}
	}


	void HandleOnMainGameplayCameraTiltChanged (float tiltValue)
	{
		ApplyStringTilting(tiltValue);
	}

	void ApplyStringTilting(float tiltDegrees)
	{
		Vector3 tiltEulerAngles = new Vector3(tiltDegrees, 0, 0);

		for(int i = 0; i < gtrStringObjects.Length; i++)
		{
			gtrStringObjects[i].transform.localEulerAngles = tiltEulerAngles;
		}
	}

	public void SetStringCount(int newStringCount)
	{
		// An unchanged count returns early with no rebuild and no spacing event; the first call
		// with 6 differs from the default 0.
		if(newStringCount == stringCount)
		{
			return;
		}

		ComponentUtility.DestroyAllChilds(gtrStringObjects);

		stringCount = newStringCount;

		// The total spread is fixed, so more strings sit closer: 6 strings are 1.2 apart, 8
		// strings 0.9.
		distanceBetweenStrings = 7.2f / (float) stringCount;



		gtrStringObjects = new GameObject[stringCount];
		stringVibrationsEnabled = new bool[stringCount];

		// Centres the row on z = 0: for 6 strings 1.2 apart the first sits at 3.0 and the last at
		// -3.0.
		float firstPositionZ = distanceBetweenStrings * (stringCount - 1) * 0.5f;

		// Index 0 is the highest-z string; indices 0 to 2 use the treble prototype and all later
		// ones the bass prototype.
		for(int i = 0; i < stringCount; i++)
		{
			stringVibrationsEnabled[i] = false;
			
			// initialize gameobject
			if(i < 3){
				// treble
				gtrStringObjects[i] = (GameObject)Instantiate(trebleStringPrototype);
			}else
			{
				// bass
				gtrStringObjects[i] = (GameObject) Instantiate(bassStringPrototype);
			}
			
			
			gtrStringObjects[i].transform.parent = this.transform;
			gtrStringObjects[i].transform.localPosition = new Vector3(0, 0, firstPositionZ);
			gtrStringObjects[i].transform.localScale = new Vector3(50, 0.15f, 1);

			firstPositionZ -= distanceBetweenStrings;
		} // for



		// Measured in world space after parenting, so any scale on this transform or its parents
		// is included.
		distanceBetweenHighestAndLowestString = GetDistanceBetweenObjects(gtrStringObjects[0], gtrStringObjects[gtrStringObjects.Length-1]);



		// Find and set light renderer references for guitar string lighter
		GuitarStringLighter guitarStringLighterRef = SingletonBehaviour<GuitarStringLighter>.GetInstance();

		if(guitarStringLighterRef != null)
		{
			// Renderer i goes into slot i of the bar setter's array, so that array needs at least
			// stringCount entries.
			GuitarStringLightSetterToRenderer barSetter = guitarStringLighterRef.guitarStringLightSetters[(int)GuitarStringLighter.GtrStringLinesType.Bars];

			if(barSetter != null)
			{
				for(int i = 0; i < stringCount; i++)
				{
					Transform glowPlaneTransform = gtrStringObjects[i].transform.Find("GlowPlane");
					
					if(glowPlaneTransform != null && glowPlaneTransform.GetComponent<Renderer>() != null)
					{
						barSetter.stringLightRenderers[i] = glowPlaneTransform.GetComponent<Renderer>();
					}
					
				}
			}
		}






		// Raised only after all positions are set, so listeners reading the span width see the new
		// layout.
		if(OnStringSpacingChanged != null)
		{
			OnStringSpacingChanged();
		}
	}






	void Awake()
	{
		// Set before building so the world distances measured inside SetStringCount already
		// include this offset.
		transform.localPosition = new Vector3(0, -0.4f, 0);
		SetStringCount(6);
	}


	// Use this for initialization
	void Start () {

		// -- get tilt from camera rotator and tilt immediately 
		float currentTilt = SingletonBehaviour<MGP3DCameraRotator>.GetInstance().GetCurrentCameraTiltDegrees();
		
		// Runs after Awake, so the strings built there exist and take the camera's tilt at once.
		ApplyStringTilting(currentTilt);


		MGP3DCameraRotator.OnMainGameplayCameraTiltChanged += HandleOnMainGameplayCameraTiltChanged;

	}

	void OnDestroy()
	{
		MGP3DCameraRotator.OnMainGameplayCameraTiltChanged -= HandleOnMainGameplayCameraTiltChanged;
	}

	void Update()
	{
		// each string vibrates by their own
		for (int i = 0; i < stringCount; i++) {
			
			if(stringVibrationsEnabled[i])
			{
				// PingPong moves y from 0 to 0.08 and back; every vibrating string uses the same
				// time, so they move together.
				float vibrationY = Mathf.PingPong(Time.timeSinceLevelLoad, 0.08f);

				Vector3 vibratedLocalPosition = gtrStringObjects[i].transform.localPosition;
				vibratedLocalPosition.y = vibrationY;

				gtrStringObjects[i].transform.localPosition = vibratedLocalPosition;

			}
		} // ) for
	}
	
	
	/*
		PUBLIC METHODS
	*/
	
	
	public float GetDistanceBetweenHighestAndLowestString()
	{
		return distanceBetweenHighestAndLowestString;
	}
	
	public float GetDistanceBetweenStrings(int indexOne, int indexTwo)
	{
		return GetDistanceBetweenObjects(gtrStringObjects[indexOne], gtrStringObjects[indexTwo]);
	}
	
	private float GetDistanceBetweenObjects(GameObject object1, GameObject object2)
	{
		return (object1.transform.position - object2.transform.position).magnitude;
	}

	
	public GameObject[] GetGuitarStringObjects()
	{
		return gtrStringObjects;
	}

	public float GetStringsMiddleDepthPosition()
	{
		return (gtrStringObjects[0].transform.position.z + gtrStringObjects[gtrStringObjects.Length-1].transform.position.z) * 0.5f;
	}

	public float GetStringsSpanWidth()
	{
		// Outer distance plus one gap: for 6 strings 1.2 apart at unit scale this is 6.0 + 1.2 =
		// 7.2. Needs at least two strings.
		return Mathf.Abs(gtrStringObjects[0].transform.position.z - gtrStringObjects[gtrStringObjects.Length-1].transform.position.z)
			+ Mathf.Abs(gtrStringObjects[0].transform.position.z - gtrStringObjects[1].transform.position.z);
	}

	
	public void PlayStringAnimation(int pos, string newAnim)
	{
		if(pos >= 0 && pos < stringCount)
		{
			// Any name other than "idle" starts vibration; y is reset to 0 either way, so a
			// stopped string rests at its base height.
			stringVibrationsEnabled[pos] = newAnim != "idle";

			Vector3 currentLocalPos = gtrStringObjects[pos].transform.localPosition;
			currentLocalPos.y = 0;
			gtrStringObjects[pos].transform.localPosition = currentLocalPos;
		}

	}
}
