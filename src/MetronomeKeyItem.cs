/*
 * Shows this item's tick when the index raised by MetronomeSettings' selection event equals order,
 * and hides it otherwise.
 */
using UnityEngine;

public class MetronomeKeyItem : MonoBehaviour {

	public int order;
	public GameObject tick;
	
	void Awake()
	{
		MetronomeSettings.OnMetronomeSettingsPressed += Activate;
	}
	void OnDestroy()
	{
		MetronomeSettings.OnMetronomeSettingsPressed -= Activate;
	}
	void Activate(int selectedIndex){
		if(selectedIndex == order){
			tick.SetActive(true);
		}else if(tick.activeSelf){
			tick.SetActive(false);
		}
	}
}
