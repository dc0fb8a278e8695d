/// <summary>
/// The short list of tunings on the tuner screen: its tabs open a tuning list, an instrument or
/// the custom tuning editor, and a locked entry opens the shop.
/// </summary>
public class ShortTuningList : UnityEngine.MonoBehaviour
{
	public delegate void ShortTuningList_Callback();

	public delegate void ShortTuningList_Callback<T>(T parameter);

	/// <summary>
	/// A tab of the tuning list: 0 guitar, 1 custom, 2 ukulele and cavaquinho, 3 bass, 4 violin
	/// family, 5 guitar 7 and 12, 6 mandolin, balalaika and banjo.
	/// </summary>
	public static event ShortTuningList_Callback<int> OnPressed;

	public static event ShortTuningList_Callback OnToInstrument;

	public static event ShortTuningList_Callback OnToCustomInstrument;

	public static event ShortTuningList_Callback<AppConstants.MainScreens> OnToShop;

	public void PressedTab(int tab)
	{
		if (OnPressed != null)
		{
			OnPressed(tab);
		}
	}

	public void PressedInstrument()
	{
		if (OnToInstrument != null)
		{
			OnToInstrument();
		}
	}

	public void PressedCustomInstrument()
	{
		if (OnToCustomInstrument != null)
		{
			OnToCustomInstrument();
		}
	}

	public void PressedShop()
	{
		if (OnToShop != null)
		{
			OnToShop(AppConstants.MainScreens.Shop);
		}
	}
}
