/*
 * Collects chords picked from the built-in packs and stores them as a custom pack in PlayerPrefs.
 * ChordPressed keeps the chords list and the selection count in step. ShowGamesButton checks the
 * count and finds a free slot for saveTo, and SaveAndStart writes the pack and raises
 * OnPressedSaveAndPlay. OnChangeSet, driven by SetsCustomWindow, reloads a saved slot through the
 * same save path.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomPackMenu : MonoBehaviour {

	public int amountOfChoosedChords;

	public GameObject chooseGame;
	public List<AppConstants.Chords> chords = new List<AppConstants.Chords>();

	#region Callback Infrastructure
	public delegate void CustomPackMenu_Callback<T>(T parameter);
	public static event CustomPackMenu_Callback<AppConstants.SecondaryScreens> OnPressedSaveAndPlay;
	#endregion

	#region Gameobject Callbacks
	void Awake() {
		SetsCustomWindow.OnLoadSetPressed += OnChangeSet;
	}

	void OnDestroy() {
		SetsCustomWindow.OnLoadSetPressed -= OnChangeSet;
	}
	#endregion

	/// <summary>
	/// Checks, if the pack is unlocked.
	/// </summary>
	public static bool CheckPacks (int pack) {
		// Either shop flag unlocks every index, even one the switch would reject. Otherwise pack 4
		// and any index outside 0 to 11 stay locked.
		if(SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion) return true;

		switch(pack) {
			case 0 : return true;
			case 1 : return true;
			case 2 : case 6 : case 7 : return true;
			case 3 : case 5 : return SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen;
			case 4 : return false;
			case 8 : case 9 : return SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen;
			case 10 : case 11 : return SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen;

			default : return false;
		}
	}

	#region OnClick-Events
	/// <summary>
	/// Close the screen.
	/// </summary>
	public void ToChooseGame () {
		Games.inPacksMenu = false;
		chooseGame.SetActive(true);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Both callers set saveTo first. Each chord becomes "name,s0,...,s5,fret" under
	/// CMG_slot_i_Chord. The UserName key gets the names joined by spaces with a trailing space,
	/// and a non-empty value is what marks the slot as taken.
	/// </summary>
	void SaveAndStart() {
		string nam = string.Empty;
		for(int i = 0; i < chords.Count; i++) {
			nam += chords[i].name + " ";
			PlayerPrefs.SetString ("CMG_" + saveTo + "_" + i + "_Chord", chords[i].name + ","+ chords[i].strings[0] + "," + chords[i].strings[1] + "," + chords[i].strings[2] + "," + chords[i].strings[3] + "," + chords[i].strings[4] + "," + chords[i].strings[5] + "," + chords[i].fret);
		}
		PlayerPrefs.SetString ("CMG_" + saveTo +"_UserName", nam);
		PlayerPrefs.Save();
		
		Games.packNumber = 100;
		
		if(OnPressedSaveAndPlay != null) OnPressedSaveAndPlay(AppConstants.SecondaryScreens.Games_CustomType);
	}
	
	/// <summary>
	/// Slot index used by SaveAndStart; -1 means no free slot was found.
	/// </summary>
	int saveTo = -1;

	public void ShowGamesButton() {
		// too less chords were selected (must be atleast 4 of 6 chords)
		if(amountOfChoosedChords < 4) {
			WarningPopUp.ShowWarningWindow(true, "TooLessChordsTitle", "TooLessChordsText");
			return;
		}

		// searching for a custom pack, where to save the data
		saveTo = -1;
		// There are nine slots, 0 to 8, and the first one with an empty UserName wins.
		for(int j = 0; j < 9; j++) {
			string ls = PlayerPrefs.GetString("CMG_" + j +"_UserName", string.Empty);
			if(string.IsNullOrEmpty(ls)) {
				saveTo = j;
				break;
			}
		}
		
		// all packs are already created!
		if(saveTo == - 1) {
			WarningPopUp.ShowWarningWindow(true, "TooManyPacksTitle", "TooManyPacksText");
			return;
		}

		SaveAndStart();
	}

	// Open the preset was selected
	public void OnChangeSet(int A) {
		chords.Clear();
		
		for(int i = 0; i < 6; i++) {
			// A missing key yields the default, whose name field is empty, so that index is
			// skipped. A found entry splits into the name plus seven numbers.
			string[] ls = PlayerPrefs.GetString ("CMG_" + A + "_" + i + "_Chord", ",0,0,0,0,0,0,0").Split(",".ToCharArray());
			if(!string.IsNullOrEmpty(ls[0])) {
				int[] strings = new int[7];
				for(int j = 0; j < strings.Length; j++) {
					// A field that fails to parse leaves 0 in that position.
					int.TryParse(ls[j+1], out strings[j]);
				}
				// Only the name, string values and fret are stored, so reloaded chords get 0 and
				// Major for the other constructor fields.
				chords.Add(new AppConstants.Chords(0, ChordTools.ChordType.Major, ls[0], strings[0], strings[1], strings[2], strings[3], strings[4], strings[5], strings[6], 0));
			}
		}

		// Saves the loaded pack back to its own slot.
		saveTo = A;
		SaveAndStart();
		amountOfChoosedChords = 0;
	}

	// One of chords was selected
	public void ChordPressed(bool selected, int chordIndex, int packIndex) {
		// Chords left over from OnChangeSet's load are dropped before the first new pick.
		if(amountOfChoosedChords == 0) chords.Clear();

		if(selected) {
            amountOfChoosedChords++;
        } else {
            amountOfChoosedChords--;
        }

        AppConstants.Chords ls = ChordLibrary.GetChord(packIndex, chordIndex);
        if(selected) {
            chords.Add(ls);
        } else {
            for(int i = 0; i < chords.Count; i++) {
                // Matching on name, fret and strings[1] separates same-named chords from different
                // packs, such as "C" in packs 0 and 8.
                if(chords[i].name == ls.name && chords[i].fret == ls.fret && chords[i].strings[1] == ls.strings[1]) {
                    chords.RemoveAt(i);
                }
            }
        }
	}

	public void ShowUnlock() {
		WarningPopUp.ShowWarningWindow(true, string.Empty, "LockedTitle");
	}
	#endregion
}
