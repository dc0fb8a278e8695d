/*
 * Routes a UI button press to one of two static events chosen by the serialized buttonType.
 * Listeners subscribe to those events, and a type without a case only logs a warning.
 */
using UnityEngine;

public class UGUI_ButtonScript : MonoBehaviour {

	public Button buttonType;

	public static event ToolsMenu_Callback OnPressed_AutoButton;
	public static event ToolsMenu_Callback OnPressed_Tuningname;

	public void Pressed()
	{
		switch (this.buttonType) {

		case Button.AutoButton:
			
			if(UGUI_ButtonScript.OnPressed_AutoButton != null)
				UGUI_ButtonScript.OnPressed_AutoButton ();
			
			break;

		case Button.TuningName:
			
			if (UGUI_ButtonScript.OnPressed_Tuningname != null)
				UGUI_ButtonScript.OnPressed_Tuningname ();
			
			break;

		default:
			Debug.LogWarning ("Missing implementation form this button. (" + this.buttonType + ")");
			break;
		}


	}

	/// <summary>
	/// Unity serializes these as ints, so renumbering AutoButton (3) or TuningName (4) changes what
	/// existing buttons send.
	/// </summary>
	public enum Button
	{
		None,
		AutoButton = 3,
		TuningName = 4
	}

	public delegate void ToolsMenu_Callback ();

}
