/*
 * Eases an Image's alpha toward endingAlpha a little each frame, starting from startingAlpha when
 * animateOnEnable is set, and can deactivate its GameObject once the fade ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class UGUI_AlphaChanger : MonoBehaviour {

	public Image Image;
	public float startingAlpha = 1;
	public float endingAlpha;
	public float speed = 2;
	public bool animateOnEnable;

	/// <summary>
	/// After the animation is complete this will disable the gameObject.
	/// </summary>
	public bool hideAfterAnimation;

	void OnEnable()
	{	
		// With animateOnEnable off, the image starts at endingAlpha, so Update snaps on its first
		// frame and, if hideAfterAnimation is set, hides the object at once.
		if (this.animateOnEnable)
			this.Image.color = new Color (this.Image.color.r, this.Image.color.g, this.Image.color.b, this.startingAlpha);
		else
			this.Image.color = new Color (this.Image.color.r, this.Image.color.g, this.Image.color.b, this.endingAlpha);
		
	}

	void Update () 
	{
		// Each frame covers deltaTime*speed of the remaining gap: from 1 toward 0 at speed 2 with
		// 0.016 s frames, alpha becomes 0.968. Once within 0.05 of the target it snaps to it.
		if(Mathf.Abs(this.endingAlpha - this.Image.color.a) > 0.05F)
			this.Image.color = new Color (this.Image.color.r, this.Image.color.g, this.Image.color.b, Mathf.Lerp(this.Image.color.a, this.endingAlpha, Time.deltaTime*this.speed));
		else
		{
			this.Image.color = new Color (this.Image.color.r, this.Image.color.g, this.Image.color.b, this.endingAlpha);
			if (this.hideAfterAnimation)
				this.gameObject.SetActive (false);
		}
			
	}
}
