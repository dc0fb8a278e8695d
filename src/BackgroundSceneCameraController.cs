/*
 * Each frame, once both references are assigned, copies the multiplier color changer's current
 * color to the background camera's clear color.
 */
using UnityEngine;

public class BackgroundSceneCameraController : MonoBehaviour {
	
	public Camera backgroundCamera;

	public ScoreMultiplierColorChanger multiplierColorChanger;

	// Update is called once per frame
	void Update () 
	{
		if(backgroundCamera != null && multiplierColorChanger != null)
		{
			backgroundCamera.backgroundColor = multiplierColorChanger.currentColor;
		}
	}
}
