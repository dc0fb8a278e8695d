/*
 * Turns a tap or click on the UI object named Collider into a tempo: the hit's angle around
 * centerPoint picks a BPM and a dial angle for MainMetronome.SetBPM. Touches are handled every
 * frame they last, each hit on Collider calling SetBPM; the mouse counts only on its press frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CircleButton : MonoBehaviour 
{
	public MainMetronome mainMetro;

	public GameObject centerPoint;
	GraphicRaycaster graphicRaycaster;
	Vector2 centerPosition;
	PointerEventData pointerEventData = new PointerEventData(null);  
	List<RaycastResult> results = new List<RaycastResult>();

	void Start () 
	{
		graphicRaycaster = GameObject.Find("Canvas").gameObject.GetComponent<GraphicRaycaster>();
		// Taken once, so the dial center is not updated if centerPoint later moves.
		centerPosition = RectTransformUtility.WorldToScreenPoint(null, centerPoint.transform.position);
	}
	void Update () 
	{
		if(Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++) 
			{
				pointerEventData.position = Input.GetTouch(i).position;
				results.Clear();
				graphicRaycaster.Raycast(pointerEventData, results);

				if(results.Count > 0)
				{
					if(results[0].gameObject.name == "Collider"){
						RaycastResult result = results[0];
						Calculate(result);
					}
				}
			}
		}else if(Input.GetMouseButtonDown(0))
		{
			pointerEventData.position = Input.mousePosition;
			results.Clear();
			graphicRaycaster.Raycast(pointerEventData, results);
			
			if(results.Count > 0)
			{
				if(results[0].gameObject.name == "Collider"){
					RaycastResult result = results[0];
					Calculate(result);
				}
			}
		}
	}

	void Calculate(RaycastResult hit)
	{
		int aziumthAngle = (int) (57.29578f * Mathf.Atan2(hit.screenPosition.y - centerPosition.y, hit.screenPosition.x - centerPosition.x));

		// Outside the bottom gap the angle maps linearly: 90 gives 194 - 59.06 = 134, -69 gives
		// 239, -110 gives 30 and -179 gives 75. From -70 to -110 the dial snaps to 240 or 30, and
		// -95 to -85 is ignored.
		if(aziumthAngle == 0){
			mainMetro.SetBPM(194,0);
		}else if(aziumthAngle == 180 || aziumthAngle == -180){
			mainMetro.SetBPM(76, 180);
		}else if(aziumthAngle > -70)
		{
			mainMetro.SetBPM((int) (194f - (aziumthAngle * 0.65625f)), aziumthAngle);
		}else if (aziumthAngle <= -110 && aziumthAngle > -180) {
			mainMetro.SetBPM((int)(30f - ((aziumthAngle + 110f) * 0.65625f)), aziumthAngle);
		}else if(aziumthAngle > -85)
		{
			mainMetro.SetBPM(240, -70);
		}else if(aziumthAngle < -95)
		{
			mainMetro.SetBPM(30, -110);
		}
	}
}
