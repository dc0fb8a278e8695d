/*
 * Keeps a transform's x rotation equal to the gameplay camera's tilt plus a fixed offset. The
 * initial tilt is applied when a rotator exists, and the static tilt event keeps it updated until
 * the object is destroyed.
 */
using UnityEngine;

public class TransformBillboardTilter : MonoBehaviour
{
    public Transform tiltTransform;
    public float tiltAngleOffset;

    void Start ()
    {
        if(tiltTransform == null)
        {
            tiltTransform = transform;
        }

        if(MGP3DCameraRotator.Instance != null)
            HandleOnMainGameplayCameraTiltChanged(MGP3DCameraRotator.Instance.initialTiltAngle);

        MGP3DCameraRotator.OnMainGameplayCameraTiltChanged += HandleOnMainGameplayCameraTiltChanged;
	}

    void OnDestroy()
    {
        MGP3DCameraRotator.OnMainGameplayCameraTiltChanged -= HandleOnMainGameplayCameraTiltChanged;
    }

    void HandleOnMainGameplayCameraTiltChanged(float newAngle)
    {
        tiltTransform.localEulerAngles = new Vector3(newAngle + tiltAngleOffset, 0, 0);
    }
}
