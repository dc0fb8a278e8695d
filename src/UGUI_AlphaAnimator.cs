/*
 * Every frame repaints the Image with the RGB of color and the separate alpha field, so color's
 * own alpha (0.5 by default) never shows and only alpha sets opacity.
 */
using UnityEngine;
using UnityEngine.UI;

public class UGUI_AlphaAnimator : MonoBehaviour {

	Image image;
	public float alpha = 1;
	public Color color = new Color (0.5f, 0.788f, 0, 0.5f);

	void OnEnable ()
	{
		image = GetComponent<Image> ();
		image.color = new Color (color.r, color.g, color.b, alpha);
	}

	void Update () 
	{
		image.color = new Color (color.r, color.g, color.b, alpha);
	}
}
