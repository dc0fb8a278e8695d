/*
 * On start, when CanvasScaleProvider.B() returns true, writes dpTablet into one edge offset or
 * anchored coordinate of this object's RectTransform, chosen by position; otherwise the editor
 * layout is left as it is. It runs once, so later changes to the fields have no effect.
 */
using UnityEngine;

public class AndroidDPScaler : MonoBehaviour {
    public enum Position {
        Left,
        Right,
        Top,
        Bottom,
        PosX,
        PosY
    }

    public int dpTablet;
    public Position position;

    void Start() {
        int dp = 0;

        if ( CanvasScaleProvider.B() ) {
            dp = dpTablet;
        } else {
            return;
        }

        // The cast throws if the object has a plain Transform, so this component belongs on UI
        // elements.
        RectTransform rect = (RectTransform)transform;

        switch ( position ) {
            case Position.Left:
                rect.offsetMin = new Vector2( dp, rect.offsetMin.y );
                break;
            case Position.Right:
                rect.offsetMax = new Vector2( dp, rect.offsetMax.y );
                break;
            case Position.Top:
                rect.offsetMax = new Vector2( rect.offsetMax.x, dp );
                break;
            case Position.Bottom:
                rect.offsetMin = new Vector2( rect.offsetMin.x, dp );
                break;
            case Position.PosX:
                rect.anchoredPosition3D = new Vector3( dp, rect.anchoredPosition3D.y, rect.anchoredPosition3D.z );
                break;
            case Position.PosY:
                rect.anchoredPosition3D = new Vector3( rect.anchoredPosition3D.x, dp, rect.anchoredPosition3D.z );
                break;
        }
    }
}
