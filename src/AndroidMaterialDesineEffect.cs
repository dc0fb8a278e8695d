/*
 * Spawns a ripple prefab under this masked object at the current touch point on each press, and
 * destroys it after AppConstants.PressDelay seconds. Only one ripple exists at a time, because a
 * new press or disabling the object destroys the old one. A PressDelay of zero turns the effect
 * off.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent( typeof( RectMask2D ) )]
public class AndroidMaterialDesineEffect : MonoBehaviour {

    GameObject newGO;
    public float defaultScale = 3;

    public void Pressed() {
        if ( AppConstants.PressDelay == 0 ) {
            return;
        }
        if ( newGO != null ) {
            Destroy( newGO );
        }
        newGO = Instantiate( Resources.Load( "PrefabsUGUI/MaterialDesingEffect1" ) ) as GameObject;

        newGO.transform.SetParent( this.gameObject.transform );

        RectTransform rect = newGO.transform as RectTransform;

        rect.localScale = new Vector3( defaultScale, defaultScale, defaultScale );
        rect.anchoredPosition = Vector2.zero;
        rect.anchoredPosition3D = Vector3.zero;
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;

        // The world position is set after the offsets are zeroed, so the reset does not undo it.
        newGO.transform.position = MouseTouchPosition.result.screenPosition;

        rect.anchorMax = Vector2.one;
        rect.anchorMin = Vector2.zero;

        // A coroutine cannot start on an inactive object, so in that case the ripple is destroyed
        // at once.
        if ( gameObject.activeSelf ) {
            StartCoroutine( DestroyIt() );
        } else {
            Destroy( newGO );
        }
    }

    IEnumerator DestroyIt() {
        yield return new WaitForSeconds( AppConstants.PressDelay );
        if ( newGO != null ) {
            Destroy( newGO );
        }
    }

    void OnDisable() {
        if ( newGO != null ) {
            Destroy( newGO );
        }
    }
}
