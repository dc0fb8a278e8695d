using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The saved custom packs (PlayerPrefs CMG_n_UserName, up to nine): a tap loads one.
/// </summary>
public class SetsCustomWindow : MonoBehaviour
{
	public delegate void SetsCustomWindow_Callback<T>(T parameter);

	public static event SetsCustomWindow_Callback<int> OnLoadSetPressed;

	/// <summary>
	/// One entry per pack slot: its label, hidden when the slot is empty.
	/// </summary>
	public Text[] setNames;

	void OnEnable()
	{
		for (int i = 0; setNames != null && i < setNames.Length; i++)
		{
			string name = PlayerPrefs.GetString("CMG_" + i + "_UserName", string.Empty);
			setNames[i].text = name;
			setNames[i].transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(name));
		}
	}

	public void PressedSet(int set)
	{
		if (OnLoadSetPressed != null)
		{
			OnLoadSetPressed(set);
		}
	}
}
