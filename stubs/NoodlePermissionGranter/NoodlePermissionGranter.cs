// Stand-in for the NoodlePermissionGranter Android plug-in: the device's runtime permissions.
// Permissions start as Granted says; asking for one grants it when the device would (AnswerGrant)
// and reports the answer through PermissionRequestCallback.
using System;

public static class NoodlePermissionGranter
{
    public enum NoodleAndroidPermission
    {
        WRITE_EXTERNAL_STORAGE,
        ACCESS_COARSE_LOCATION,
        ACCESS_FINE_LOCATION,
        READ_PHONE_STATE,
        RECORD_AUDIO
    }

    public static Action<bool> PermissionRequestCallback;

    /// <summary>Whether the microphone permission is held now.</summary>
    public static bool Granted = true;

    /// <summary>The user's answer when the app asks.</summary>
    public static bool AnswerGrant = true;

    public static bool CheckPermission(NoodleAndroidPermission permission)
    {
        return Granted;
    }

    public static void GrantPermission(NoodleAndroidPermission permission)
    {
        Granted = AnswerGrant;
        PermissionRequestCallback?.Invoke(Granted);
    }
}
