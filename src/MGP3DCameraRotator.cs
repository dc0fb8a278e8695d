/*
 * Places a camera on a circle of radius distance around lookAtTarget in the local Y-Z plane,
 * pitched down by the tilt angle, and raises a static event whenever the tilt changes.
 */
using UnityEngine;

public class MGP3DCameraRotator : SingletonBehaviour<MGP3DCameraRotator>
{
    public delegate void MGP3DCameraRotatorCallback<T>(T parameter);

    public static event MGP3DCameraRotatorCallback<float> OnMainGameplayCameraTiltChanged;

    public Transform cameraTransform;
    public Vector3 lookAtTarget;
    public float distance;
    private float tiltAngleDegrees;
    private Vector3 initialLookAtTarget;

    public float initialTiltAngle = 45.0f;

    void Awake ()
    {
        RegisterSingleton ();

        initialLookAtTarget = lookAtTarget;

        if (cameraTransform == null)
        {
            cameraTransform = transform;
        }

        // tiltAngleDegrees starts at 0, so an initialTiltAngle of 0 returns early without
        // positioning the camera or raising the event.
        SetTiltAngleDegrees(initialTiltAngle);
    }

    void OnDestroy()
    {
        UnregisterSingleton ();
    }

    public void UpdateCameraPosition()
    {
        cameraTransform.localEulerAngles = new Vector3(tiltAngleDegrees, 0.0f, 0.0f);

        const float degreesToRadians = 0.017453292f;

        float tiltAngleRadians = tiltAngleDegrees * degreesToRadians;

        // At 45 degrees and a distance of 10, y and z are both about 7.07, so the camera sits at
        // (0, 7.07, -7.07) plus the target.
        float z = Mathf.Cos(tiltAngleRadians) * distance;
        float y = Mathf.Sin(tiltAngleRadians) * distance;

        Vector3 currentPosition = cameraTransform.localPosition;

        currentPosition.x = 0.0f;
        currentPosition.y = y;
        currentPosition.z = -z;
        
        cameraTransform.localPosition = currentPosition + lookAtTarget;
    }

    public void ShowContents(bool show)
    {
        if (show)
        {
            // Both branches start from the initial target, so repeated hide calls do not keep
            // lowering it.
            lookAtTarget = initialLookAtTarget;
        }
        else
        {
            lookAtTarget = initialLookAtTarget;
            lookAtTarget.y = -50.0f;
        }

        UpdateCameraPosition();
    }
    
    public void SetTiltAngleDegrees(float value)
    {
        // Exact-equality guard: setting the same angle skips repositioning and the event.
        if (tiltAngleDegrees == value)
        {
            return;
        }

        tiltAngleDegrees = value;
        UpdateCameraPosition();

        if (OnMainGameplayCameraTiltChanged != null)
        {
            OnMainGameplayCameraTiltChanged(tiltAngleDegrees);
        }
    }

    public float GetCurrentCameraTiltDegrees()
    {
        return tiltAngleDegrees;
    }
}
