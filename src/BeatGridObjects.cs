using UnityEngine;

/// <summary>
/// Keeps a fixed pool of beat blocks for the beats around the playback position, with two index
/// maps kept as inverses of each other; -1 marks an unused entry in both.
/// </summary>
public class BeatGridObjects : MonoBehaviour {

	private GameObject[] gridObjects;

	public Transform gridObjectsParent;

	public GameObject gridObjectPrefab;

	public ScoreMultiplierColorChanger rodColorChanger;

	private TabBlocks tabBlocksReference;

	// contains beat id corresponding to index of this array (= grid object in pool index)
	public int[] poolIdsCorrespondingToObjectIds;
	
	// contains object id corresponding to index of this array (= beat id)
	public int[] objectIdsCorrespondingToPoolIds;

	// for color setting through ColorChanger reference
	private FretboardBlock singleFretboardBlockRef;

	// -- to signal change in string spacing to move grid pool objects
	private bool spacingHasChanged;

	private int currentBeatId;
	private int previousMinBeatId = -1;

	// Use this for initialization
	void Start () {
	
		if(gridObjectsParent == null)
		{
			gridObjectsParent = gameObject.transform;
		}
		tabBlocksReference = SingletonBehaviour<TabBlocks>.GetInstance();

		CreateGridObjectsPool();

		MessageBus.Subscribe(MessageBus.MessageType.FretboardSpacingChanged, HandleFretboardSpacingChanged);
	}
	


	void OnDestroy()
	{
		MessageBus.Unsubscribe(MessageBus.MessageType.FretboardSpacingChanged, HandleFretboardSpacingChanged);
	}

	// -- for color changer to change all rod colors at the same time
	// -- instead of changing material
	void SetRodColoring(Color newColor)
	{
		if(singleFretboardBlockRef != null)
		{
			singleFretboardBlockRef.SetSharedRodColor(newColor);
		}
	}

	void HandleFretboardSpacingChanged(Object sender, string debugMessage)
	{
		spacingHasChanged = true;
	}

	// Update is called once per frame
	void Update () {

		// get color from changer reference and set it to grid parent script ('global' color)
		SetRodColoring(rodColorChanger.currentColor);

		UpdateGridObjects();
	
	}


	public float GetBlocksTopYPosition()
	{
		return transform.localPosition.y + gridObjectPrefab.transform.localScale.y;
	}

	/*
	 * ************************************************************************
	 *  Rod highlight functions
	 * ************************************************************************
	 */

	void SetBeatBlockRodActive(int beatId, bool isActive)
	{
		if(beatId >= 0)
		{
			int poolId = poolIdsCorrespondingToObjectIds[beatId];
			if(poolId >= 0)
			{
				gridObjects[poolId].GetComponent<FretboardBlock>().SetRodEnabled(isActive);
			}
		}
	}


	/*
	 * ************************************************************************
	 *  Private methods
	 * ************************************************************************
	 */

	// creates the pool of visible beat blocks
	void CreateGridObjectsPool()
	{
		int visibleBeatsCount = 40;

		// add more to pool
		if(gridObjects == null)
		{
			gridObjects = new GameObject[visibleBeatsCount];
			
			for(int i = 0; i < gridObjects.Length; i++)
			{
				gridObjects[i] = (GameObject)Instantiate(gridObjectPrefab);
				gridObjects[i].transform.localPosition = Vector3.zero;
				gridObjects[i].transform.localRotation = Quaternion.identity;
				gridObjects[i].transform.parent = gridObjectsParent;
				gridObjects[i].SetActive(false);
			}
		}
		else
		{
			if(gridObjects.Length < visibleBeatsCount)
			{
				GameObject[] tmpPool = new GameObject[visibleBeatsCount];
				int i = 0;
				for(; i < gridObjects.Length; i++)
				{
					tmpPool[i] = gridObjects[i];
				}
				for(; i < tmpPool.Length; i++)
				{
					tmpPool[i] = (GameObject)Instantiate(gridObjectPrefab);
					tmpPool[i].transform.localPosition = Vector3.zero;
					tmpPool[i].transform.localRotation = Quaternion.identity;
					tmpPool[i].transform.parent = gridObjectsParent;
					tmpPool[i].SetActive(false);
				}
				gridObjects = tmpPool;
			}
		}

		// initialize pool id <-> object id corresponding arrays
		objectIdsCorrespondingToPoolIds = new int[gridObjects.Length];

		// since grid objects are not rotated same way as strings, apply proper scaling from parent
		float stringsSpanWidth = tabBlocksReference.gtrStringsRef.GetStringsSpanWidth();

		// The parent's z scale stretches the blocks across the strings; read once when the pool is
		// built.
		gridObjectsParent.localScale = new Vector3(1, 1, stringsSpanWidth);

		// All blocks share the rod material, so one block is enough to recolor every rod.
		singleFretboardBlockRef = gridObjects[0].GetComponent<FretboardBlock>();
	}







	void UpdateGridObjects()
	{
		int beatCount;

		BeatTracker onsets = LanleTor.ExerciseAudioHost.GetTempoTrack();
		if(onsets == null)
		{
			return;
		}
		
		float[] beats = onsets.GetBeatTimes();
		
		if(beats == null)
		{
			return;
		}
		
		beatCount = beats.Length;
		
		if(beats.Length == 0)
		{
			return;
		}

		// poolIdsCorrespondingToObjectIds is only sized in ReloadSparseBlocks; until it matches
		// the current beat list, nothing is drawn. It is also null before the first reload, which
		// throws here.
		if(poolIdsCorrespondingToObjectIds.Length != beatCount)
		{
			return;
		}

		// -- find current beat
		float currentPlaybackPositionTimeBlocks = tabBlocksReference.BlocksPlaybackPositionTime;

		for(int i = 0; i < beats.Length; i++)
		{
			// this is current beat the moment we invoke
			// beats are furher from the object via i counter
			if(beats[i] > currentPlaybackPositionTimeBlocks)
			{
				currentBeatId = i;
				break;
			}
		}

		// visible beats count can be odd or even, doesn't matter
		int halfVisible = gridObjects.Length >> 1;

		// min beat id this method call
		int minBeatId = currentBeatId - halfVisible;
		if(minBeatId < 0)
		{
			minBeatId = 0;
		}

		// optimization, return if nothing changes and spacing hasn't changed
		if(previousMinBeatId == minBeatId && !spacingHasChanged)
		{
			return;
		}
		else
		{
			// update cache if continue to possibly update
			previousMinBeatId = minBeatId;
		}

		// max beat id this method call
		int maxBeatId = minBeatId + gridObjects.Length - 1;
		// Near the end fewer than 40 beats remain, so the window is clipped to the last beat.
		if(maxBeatId >= beatCount)
		{
			maxBeatId = beatCount - 1;
		}



		// just in case
		if(poolIdsCorrespondingToObjectIds.Length != beatCount)
		{
			return;
		}


		// set previous beat blocks inactive
		for(int i = 0; i < objectIdsCorrespondingToPoolIds.Length; i++)
		{
			int id = objectIdsCorrespondingToPoolIds[i];
			if(id != -1)
			{
				if(id < minBeatId || id > maxBeatId)
				{
					objectIdsCorrespondingToPoolIds[i] = -1;
					poolIdsCorrespondingToObjectIds[id] = -1;
				}
			}
		}
		



		for(int beatId = minBeatId; beatId <= maxBeatId; beatId++)
		{
			if(poolIdsCorrespondingToObjectIds[beatId] == -1)
			{
				// find free gridObject in pool
				int foundObjectId = -1;
				for(int j = 0; j < objectIdsCorrespondingToPoolIds.Length; j++)
				{
					
					if(objectIdsCorrespondingToPoolIds[j] == -1)
					{
						foundObjectId = j;
						break;
					}
				}
				
				if(foundObjectId == -1)
				{
					// Logged only; SetBlockForGridObject is still called with -1 and throws.
					Debug.LogError("No free block for beat id "+ beatId);
				}
				
				
				SetBlockForGridObject(foundObjectId, beatId);
			}
			else if(spacingHasChanged) // - optimization; object ids already exist, maybe move used blocks if string spacing changed
			{
				SetBlockForGridObject(poolIdsCorrespondingToObjectIds[beatId], beatId);
			}
		} // )for

		// event for spacing has been handled
		spacingHasChanged = false;
		
	} // void UpdateGridObjects()





	/*
	 * ************************************************************************
	 *  Public utility methods
	 * ************************************************************************
	 */

	public int GetCurrentBeatId()
	{
		// currentBeatId is the first beat still ahead, so the beat being played is the one before
		// it; returns -1 at the start.
		return currentBeatId-1;
	}

	public GameObject GetBeatBlockForBeatId(int beatId)
	{
		if(poolIdsCorrespondingToObjectIds == null)
		{
			return null;
		}

		if(gridObjects == null)
		{
			return null;
		}

		if(beatId < 0 || beatId >= poolIdsCorrespondingToObjectIds.Length)
		{
			return null;
		}

		int poolId = poolIdsCorrespondingToObjectIds[beatId];
		
		if(poolId < 0 || poolId >= gridObjects.Length)
		{
			return null;
		}
		
		
		return gridObjects[poolId];
	}

	public float GetTimeForBeatId(int beatId)
	{
		BeatTracker onsets = LanleTor.ExerciseAudioHost.GetTempoTrack();
		if(onsets == null)
		{
			return 0.0f;
		}
		
		float[] beats = onsets.GetBeatTimes();
		// No bounds check: beatId must be a valid beat index.
		return beats[beatId];
	}

	// reload shown blocks (in case of reload of data)
	public bool ReloadSparseBlocks()
	{
		// Grows the pool if needed and reallocates the reverse map, so both maps must be cleared
		// below before reuse.
		CreateGridObjectsPool();

		if(gridObjects[0] == null)
		{
			return false;
		}

		BeatTracker onsets = LanleTor.ExerciseAudioHost.GetTempoTrack();
		if(onsets == null)
		{
			return false;
		}
		
		float[] beats = onsets.GetBeatTimes();
		
		if(beats == null)
		{
			return false;
		}



		int beatCount;

		beatCount = beats.Length;
		
		poolIdsCorrespondingToObjectIds = new int[beatCount];

		for(int i = 0; i < poolIdsCorrespondingToObjectIds.Length; i++)
		{
			poolIdsCorrespondingToObjectIds[i] = -1;
		}
	
		for(int i = 0; i < objectIdsCorrespondingToPoolIds.Length; i++)
		{
			objectIdsCorrespondingToPoolIds[i] = -1;
		}

		int minCount = gridObjects.Length;
		if(beatCount < minCount)
		{
			minCount = beatCount;
		}

		// Places the first min(pool size, beat count) beats; later windows are filled in by
		// UpdateGridObjects.
		for(int i = 0; i < minCount; i++)
		{
			SetBlockForGridObject(i, i);
		}
		return true;
	}






	/*
	 * ************************************************************************
	 *  Private block methods
	 * ************************************************************************
	 */
	
	// move pooled object by gridObjectsPoolId index to position of beatId
	void SetBlockForGridObject(int gridObjectsPoolId, int beatId)
	{
		BeatTracker onsets = LanleTor.ExerciseAudioHost.GetTempoTrack();
		if(onsets == null)
		{
			return;
		}
		
		float[] beats = onsets.GetBeatTimes();

		float leftTime = beats[beatId];
		float rightTime = leftTime + 0.1f;
		
		// next beat vs. +0.1 which is a total guess at the moment
		if(beatId + 1 < beats.Length)
		{
			rightTime = beats[beatId+1];
		}
		
		PlaybackTimeTo3DPositionMapper mapper = tabBlocksReference.TimeToPositionMapper;
		
		float leftX = mapper.GetPositionForPlaybackTime(leftTime);
		float rightX = mapper.GetPositionForPlaybackTime(rightTime);
		
		float width = rightX - leftX;

		if(!gridObjects[gridObjectsPoolId].activeInHierarchy)
		{
			gridObjects[gridObjectsPoolId].SetActive(true);
		}
		
		Vector3 localPos = Vector3.zero;
		// The 0.05 extra width makes neighbouring blocks overlap slightly so no gap shows between
		// them; the centre is then leftX plus half the widened width.
		width += 0.05f;
		localPos.x = (leftX + 0.5f*width);
		gridObjects[gridObjectsPoolId].transform.localPosition = localPos;
		gridObjects[gridObjectsPoolId].transform.localScale = new Vector3(width, 1, 1);
		gridObjects[gridObjectsPoolId].transform.localRotation = Quaternion.identity;
		

		// beat id or every second to determine dark or light object
		int alternatingBeatId = onsets.GetPriorBeatIndex(beatId);
		int alternatingValue = alternatingBeatId % 2;

		gridObjects[gridObjectsPoolId].GetComponent<FretboardBlock>().SetBasicColoring(alternatingValue == 0);

		// Both maps must be updated together so each stays the inverse of the other.
		poolIdsCorrespondingToObjectIds[beatId] = gridObjectsPoolId;
		objectIdsCorrespondingToPoolIds[gridObjectsPoolId] = beatId;


		int[] barIdAlternations = onsets.GetBeatIndices();

		// The rod is lit only on the beat whose index GetBeatIndices lists for this group, marking
		// the start of a bar.
		SetBeatBlockRodActive(beatId, barIdAlternations[alternatingBeatId] == beatId);
	}
}
