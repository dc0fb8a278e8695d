/*
 * Sends an install report and then opens a URL, and provides the advertising-id lookup that
 * ABTests also uses. TrackInstall posts a JSON object with the identifier and medium to the
 * install endpoint on the caller's MonoBehaviour. It opens the URL once that request completes, or
 * at once if no identifier is available.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class InstallTracker
{
    public InstallTracker() { }

    public void TrackInstall(MonoBehaviour monoBehaviour, string url, string medium)
    {
        string advertisingId = GetAdvertisingId();

        // A null or empty id, for example when limit-ad-tracking is on, skips the report and opens
        // the URL directly.
        if (!string.IsNullOrEmpty(advertisingId))
        {
            var headers = new Dictionary<string, string>();
            headers.Add("Content-type", "application/json");
            string message = "{\"identifier\":\"" + advertisingId + "\", \"medium\":\"" + medium + "\"}";
            byte[] dataBytes = Encoding.UTF8.GetBytes(message); ;

            // The coroutine runs on the passed MonoBehaviour because this class is not a
            // component.
            monoBehaviour.StartCoroutine(Request("https://api.tuner.example/install", dataBytes, headers, url));
        }
        else
        {
            Application.OpenURL(url);
        }

    }

    /// <summary>
    /// First tries the Google Play advertising id and returns null when limit-ad-tracking is
    /// enabled. If that throws, it falls back to the Settings.Secure android_id, and if that also
    /// throws it returns the non-empty string "null".
    /// </summary>
    public static string GetAdvertisingId()
    {
        string androidId = null;

        try
        {

            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
            AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);

            if (!adInfo.Call<bool>("isLimitAdTrackingEnabled"))
                androidId = adInfo.Call<string>("getId").ToString();
        }
        catch
        {
            try
            {
                AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
                androidId = secure.CallStatic<string>("getString", contentResolver, "android_id");
            }
            catch
            {
                androidId = "null";
                Debug.LogError("Failed to get advertising id");
            }

        }
        return androidId;
    }

    IEnumerator Request(string url, byte[] dataBytes, Dictionary<string, string> headers, string secondUrl)
    {
        using (WWW www = new WWW(url, dataBytes, headers))
        {
            if (www == null)
            {
                yield break;
            }

            yield return www;
        }
        // Runs after the request finishes, whether it succeeded or not.
        Application.OpenURL(secondUrl);
    }

}
