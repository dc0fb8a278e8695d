/*
 * Singleton component whose IsEditorActive always returns false and whose song hand-off method
 * performs no work.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using PhoneGuitarTab;
using PhoneGuitarTab.Exercises;
using PhoneGuitarTab.Tablature.GuitarPro;

public class IngameSongEditor : SingletonBehaviour<IngameSongEditor>
{
	public static bool IsEditorActive()
	{
		return false;
	}

	public void PassEditorSongToExerciseSong()
	{

	}
}
