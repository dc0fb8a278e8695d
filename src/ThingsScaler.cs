/*
 * Shows this object and plays the ScaleInOut clip after delay seconds, optionally setting a child
 * label first; OnEnd hides the object again when hideOnEnd is set. Start deactivates the object
 * unless defaultVisible is set or a scale was already requested, and it collapses X and Y scale to
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ThingsScaler : MonoBehaviour {
    private const string AnimationName = "ScaleInOut";
    public bool hideOnEnd = false;
    public bool defaultVisible = false;
    public float speed = 0.0f;
    public float delay = 0.0f;
    private bool scaleRequested = false;

    // Use this for initialization
    void Start() {
        this.gameObject.SetActive( defaultVisible || scaleRequested );
        this.gameObject.transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
    }

    public void ScaleInOut( string A = "" ) {
        if ( !string.IsNullOrEmpty( A ) ) {
            // This needs a child named Text that has a Text component; a null or empty argument
            // keeps the current label.
            this.gameObject.transform.Find( "Text" ).GetComponent<Text>().text = A;
        }
        scaleRequested = true;
        this.gameObject.SetActive( true );
        StartCoroutine( runAnimation() );
    }

    IEnumerator runAnimation() {
        yield return new WaitForSeconds( delay );
        this.GetComponent<Animation>().Play( AnimationName, PlayMode.StopAll );
    }

    public void OnEnd() {
        if ( hideOnEnd ) {
            this.gameObject.SetActive( false );
        }
    }
}
