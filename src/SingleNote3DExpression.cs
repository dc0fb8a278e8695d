/*
 * Shows a marker above a note for a hammer-on, pull-off, slide or bend, made of a text label and
 * an arc sprite. ShowExpression picks the marker from the note data and hides the object when
 * nothing applies. The arc's length and tilt come from UpdateArcSizeAndTilt. It combines the width
 * set by the note block, a direction clamped to -1..1 and a per-type scale.
 */
using UnityEngine;

public class SingleNote3DExpression : MonoBehaviour 
{
	float arcScale = 1.6f;
	float setArcWidth = 1;

	public TextMesh expressiveLabel;
	public SpriteRenderer labelBg;
	public SpriteRenderer arcRenderer;
	private int arcDirection;
	private bool upsideDownSprite;
	public Sprite hammerOnPullOffArcSprite;
	public Sprite slideArcSprite;

	public void SetLabelBgColor(Color newColor)
	{
		labelBg.color = newColor;
	}

	public void SetLabelText(string text)
	{
		expressiveLabel.text = text;
	}

	public void SetArcWidth(float arcWidth)
	{
		setArcWidth = arcWidth;
		UpdateArcSizeAndTilt();
	}

	public void ShowExpression(PhoneGuitarTab.Tablature.GuitarPro.GuitarProNote interestingInfo, int previousStringFret)
	{
		if (interestingInfo == null)
		{
			gameObject.SetActive(false);
			return;
		}

		bool expressionFound = false;

		if (interestingInfo.HammerOnPullOff)
		{
			// The sign of previousStringFret picks hammer-on or pull-off; zero shows neither.
			if (previousStringFret > 0)
			{
				ShowHammerOn();

				expressionFound = true;
			}
			else if (previousStringFret < 0)
			{
				ShowPullOff();

				expressionFound = true;
			}
		}
		
		// The checks are not exclusive; a later match overwrites the label and sprite, so a bend
		// wins over a slide.
		if (interestingInfo.Slide == PhoneGuitarTab.Tablature.GuitarPro.Slide.LegatoSlide || interestingInfo.Slide == PhoneGuitarTab.Tablature.GuitarPro.Slide.ShiftSlide)
		{
			ShowSlide();

			// The raw fret value is stored, but UpdateArcSizeAndTilt clamps it, so any rise tilts
			// the arc as much as 1 does.
			SetArcDirection(previousStringFret);

			expressionFound = true;
		}
		
		if (interestingInfo.Slide == PhoneGuitarTab.Tablature.GuitarPro.Slide.OutDownward || interestingInfo.Slide == PhoneGuitarTab.Tablature.GuitarPro.Slide.OutUpward)
		{
			ShowSlide();

			int outw = interestingInfo.Slide == PhoneGuitarTab.Tablature.GuitarPro.Slide.OutUpward ? 1 : -1;

			SetArcDirection(outw);

			expressionFound = true;
		}

		if (interestingInfo.Bend != null)
		{
			arcRenderer.sprite = hammerOnPullOffArcSprite;
			upsideDownSprite = true;

            int bendDirection;
			switch (interestingInfo.Bend.Type)
			{
				case PhoneGuitarTab.Tablature.GuitarPro.BendType.PrebendRelease:
				bendDirection = -1;
				break;
				
				default:
				bendDirection = 1;
				break;
			}

			// A bend forces width and scale to 1, discarding the width from SetArcWidth until it
			// is called again.
			arcScale = 1;
			setArcWidth = 1;
			SetArcDirection(bendDirection);

			string bendLabel = BendValueToLabel(interestingInfo.Bend.Value);
			SetLabelText(bendLabel);

			expressionFound = true;
		}



		gameObject.SetActive(expressionFound);
	}

	public static string BendValueToLabel(int bendValue)
	{
		// Bend values map to quarter steps: 50 gives 2 quarters, "½"; 100 gives "1"; 150 gives 6
		// quarters, "1½". Zero and all negative values give an empty string.
		int quarters = Mathf.RoundToInt((float)bendValue * 0.04f);
		int wholes = quarters / 4;
		string rt = string.Empty;
		if (wholes > 0)
		{
			rt = wholes.ToString();
		}
		int rem = quarters % 4;
		switch (rem)
		{
			case 1:
			rt += "¼";
			break;

			case 2:
			rt += "½";
			break;

			case 3:
			rt += "¾";
			break;
		}

		return rt;
	}

	void ShowSlide()
	{
		SetLabelText("SL");
		arcRenderer.sprite = slideArcSprite;
		upsideDownSprite = false;
		arcScale = 1.55f;
	}

	void UpdateArcSizeAndTilt()
	{
		// Only the arc is hidden; the label stays visible.
		if (setArcWidth <= 0)
		{
			arcRenderer.enabled = false;
			return;
		}

		// Treats the arc as the hypotenuse of a triangle with legs setArcWidth and half the
		// direction. Width 1 with direction 1 gives a length of about 1.118 and a tilt of about
		// 26.6°.
		float smallerHalf = 0.5f * Mathf.Clamp(arcDirection, -1, 1);
		float arcEdge = Mathf.Sqrt(setArcWidth * setArcWidth + smallerHalf * smallerHalf);
		float tilt = Mathf.Asin(smallerHalf / arcEdge) * Mathf.Rad2Deg;
		if (upsideDownSprite)
		{
			tilt += 180;
		}

		Transform arcTransform = arcRenderer.gameObject.GetComponent<Transform>();
		arcTransform.localEulerAngles = new Vector3(0,0, tilt);
		ComponentUtility.SetLocalScaleX(arcEdge * arcScale, arcTransform);
		
		arcRenderer.enabled = true;
	}

	void SetArcDirection(int newDirection)
	{
		arcDirection = newDirection;

		UpdateArcSizeAndTilt();
	}

	void ShowHammerOn()
	{
		SetLabelText("H");
		arcRenderer.sprite = hammerOnPullOffArcSprite;
		upsideDownSprite = false;
		arcScale = 1.6f;
		SetArcDirection(0);
	}

	void ShowPullOff()
	{
		SetLabelText("P");
		arcRenderer.sprite = hammerOnPullOffArcSprite;
		upsideDownSprite = false;
		arcScale = 1.6f;
		SetArcDirection(0);
	}
}
