using System;
using UnityEngine;

public class SearchUtils {
	/// <summary>
	/// Returns the prior and next elements to an element in the array.
	/// </summary>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	/// <param name="array">The array.</param>
	/// <param name="element">The element to perform binary searh by.</param>
	/// <param name="priorIndex">The previous element index.</param>
	/// <param name="nextIndex">The next element index.</param>
	/// <remarks>If the array is null or empty, previous and next are set to -1.</remarks>
	public static void FindPriorAndNextElementsInIncreasingArray<T>(T[] array, T element, out int priorIndex, out int nextIndex) {
		priorIndex = -1;
		nextIndex = -1;
		
		if(array == null || array.Length < 1)
			return;

		// With duplicate values, the match found may be any one of the equal elements.
		int searchIndex = Array.BinarySearch(array, element);
		if(searchIndex < 0)
		{
			// Assert ~index is the index of the next bigger element to the element we are looking for...
			int nextBiggerElementIdx = ~searchIndex;

			// If no next bigger element exists...
			if(nextBiggerElementIdx >= array.Length)
			{
				// Set the previous one to the last element...
				priorIndex = array.Length - 1;
				
				// And set that there is no next element...
				nextIndex = -1;
			}
			else
			{
				// Store the next bigger element index...
				nextIndex = nextBiggerElementIdx;

				// If the element is not the first one...
				if(nextIndex - 1 >= 0)
				{
					// Let's store the previous element index...
					priorIndex = nextIndex - 1;
				}
			}
		}
		else
		{
			// If item was found...

			// Store the item index as previous...
			priorIndex = searchIndex;
			
			// And if possible, store the next element aswell...
			if(priorIndex + 1 < array.Length)
			{
				nextIndex = priorIndex + 1;
			}
		}
	}
	
	/// <summary>
	/// Returns the prior element to an element in the array.
	/// </summary>
	/// <param name="array">The array.</param>
	/// <param name="element">The element to perform binary search by.</param>
	/// <typeparam name="T">
	/// The first type parameter.
	/// </typeparam>
	/// <returns>
	/// The prior element index in the array.
	/// </returns>
	public static int FindPriorElementIndexInIncreasingArray<T>(
		T[] array,
		T element)
		{
			// Returns -1 when there is nothing at or before the element, or when the array is null
			// or empty.
			int resA = -1, resB = -1;
			FindPriorAndNextElementsInIncreasingArray(array, element, out resA, out resB);
			
			return resA;
		}

	/// <summary>
	/// Finds the next element index in increasing array.
	/// </summary>
	/// <param name="array">Array of items to search in.</param>
	/// <param name="element">Element to search with.</param>
	/// <typeparam name="T">Type of item.</typeparam>
	/// <returns> Index of the next element, corresponding to the element from the array. </returns>
	public static int FindNextElementIndexInIncreasingArray<T>(
		T[] array,
		T element)
	{
		// An exact match counts as prior, so the next index points past it, or is -1 when the
		// match is the last element.
		int resA = -1, resB = -1;
		FindPriorAndNextElementsInIncreasingArray(array, element, out resA, out resB);

		return resB;
	}

	/// <summary>
	/// Does a linear scan, so the values need not be sorted. On equal distances the first index
	/// wins, and a null or empty array gives -1.
	/// </summary>
	public static int FindClosestValueIndex(float value, float[] values)
	{
		int result = -1;
		if(values != null)
		{
			float bestDist = float.MaxValue;
			for(int tt = 0; tt < values.Length; ++tt)
			{
				float currDist = Math.Abs(values[tt] - value);
				if(currDist < bestDist)
				{
					bestDist = currDist;
					result = tt;
				}
			}
		}
		
		return result;
	}

	/// <summary>
	/// Takes a raw Array.BinarySearch result. A miss becomes the insertion index, and a hit becomes
	/// the index after it, which can equal the array length.
	/// </summary>
	static public int GetNextIndexFromSearch(int searchResult)
	{
		if (searchResult < 0)
			return ~searchResult;
		else
			return searchResult + 1;
	}
	
	/// <summary>
	/// A miss just before the first element returns -1.
	/// </summary>
	static public int GetPriorIndexFromSearch(int searchResult)
	{
		if (searchResult < 0)
			return ~searchResult - 1;
		else
			return searchResult;
	}
}
