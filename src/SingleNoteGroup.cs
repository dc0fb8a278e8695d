/*
 * Keeps an ordered list of note blocks taken from a pool; ReserveNotes grows or shrinks it. The
 * setters apply array entry i to block i.
 */
using UnityEngine;
using System.Collections.Generic;

public class SingleNoteGroup : MonoBehaviour 
{

	public GameObjectPool singleNoteBlockPool;

	public List<SingleNote3DBlock> SingleNote3DBlocks
	{
		get;
		private set;
	}

	void Awake()
	{
		SingleNote3DBlocks = new List<SingleNote3DBlock>();
	}

	SingleNote3DBlock GetNoteBlockInstance()
	{
		GameObject singleNoteGO = singleNoteBlockPool.GetFromPool();
		Transform singleNoteBlockTransform = singleNoteGO.transform;
		// Pooled objects can keep an old parent, scale and position, so all three are reset on
		// reuse.
		singleNoteBlockTransform.parent = transform;
		singleNoteBlockTransform.localScale = Vector3.one;
		singleNoteBlockTransform.localPosition = Vector3.zero;
		SingleNote3DBlock singleNoteBlock = singleNoteGO.GetComponent<SingleNote3DBlock>();
		singleNoteBlock.enabled = true;
		return singleNoteBlock;
	}

	void ReleaseNoteBlockInstance(SingleNote3DBlock block)
	{
		GameObject blockGO = block.gameObject;
		block.enabled = false;
		singleNoteBlockPool.ReturnToPool(blockGO);

		// The position is cleared after returning, so the object does not keep the group's offset.
		blockGO.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Each array passed to these setters needs at least as many entries as there are blocks;
	/// extras are ignored and shorter arrays throw.
	/// </summary>
	public void SetNoteZPositions(float[] zPositions)
	{
		int noteNumber = SingleNote3DBlocks.Count;
		for (int i = 0; i < noteNumber; i++)
		{
			ComponentUtility.SetLocalPositionZ(zPositions[i], SingleNote3DBlocks[i].GetComponent<Transform>());
		}
	}
	
	public void SetNoteLabels(string[] newLabels)
	{
		int noteNumber = SingleNote3DBlocks.Count;
		for (int i = 0; i < noteNumber; i++)
		{
			SingleNote3DBlocks[i].SetFretLabelText(newLabels[i]);
		}
	}
	
	public void SetNoteColors(Color32[] colorsToSet)
	{
		int noteNumber = SingleNote3DBlocks.Count;
		for (int i = 0; i < noteNumber; i++)
		{
			SingleNote3DBlocks[i].SetNoteColor(colorsToSet[i]);
		}
	}

	public void SetOneColorForAllNotes(Color32 colorToSet)
	{
		int noteNumber = SingleNote3DBlocks.Count;
		for (int i = 0; i < noteNumber; i++)
		{
			// Uses SetNoteColor's default, so the expression background changes too.
			SingleNote3DBlocks[i].SetNoteColor(colorToSet);
		}
	}
	
	public void SetNotesWidth(float newWidth)
	{
		int noteNumber = SingleNote3DBlocks.Count;
		for (int i = 0; i < noteNumber; i++)
		{
			SingleNote3DBlocks[i].SetNoteWidth(newWidth);
		}
	}

	public void ReserveNotes(int noteNumber)
	{
		// Removes from the end so the remaining indices stay the same: 5 blocks reserved down to 3
		// releases indices 4 and 3. A negative count empties the list.
		while (noteNumber < SingleNote3DBlocks.Count)
		{
			int lastIndex = SingleNote3DBlocks.Count - 1;
			SingleNote3DBlock lastNoteBlock = SingleNote3DBlocks[lastIndex];
			SingleNote3DBlocks.RemoveAt(lastIndex);
			ReleaseNoteBlockInstance(lastNoteBlock);
		}
		while (noteNumber > SingleNote3DBlocks.Count)
		{
			SingleNote3DBlock nextNoteBlock = GetNoteBlockInstance();
			SingleNote3DBlocks.Add(nextNoteBlock);
		}
	}
}
