/*
 * Keeps this object's local z at 0.525 times the span width of the assigned string set, updating
 * it each time that set raises its string spacing event.
 */
using UnityEngine;

public class FretboardBackPositioner : MonoBehaviour {

	public GtrStringObjects fretboardStrings;

	void Awake()
	{
		if(fretboardStrings != null)
		{
			fretboardStrings.OnStringSpacingChanged += HandleOnStringSpacingChanged;
		}
	}

	void OnDestroy()
	{
		if(fretboardStrings != null)
		{
			fretboardStrings.OnStringSpacingChanged -= HandleOnStringSpacingChanged;
		}
	}

	void HandleOnStringSpacingChanged ()
	{
		ComponentUtility.SetLocalPositionZ(fretboardStrings.GetStringsSpanWidth() * 0.525f, gameObject.GetComponent<Transform>());
	}
}
