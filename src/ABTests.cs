/*
 * Fetches server-supplied A/B values at start-up, but only when the localization language is
 * English. It keeps them in the static listABText map keyed by ABText, and SendClick uses those
 * values to decide how to open a link. The start-up request posts to the A/B endpoint; on a
 * successful reply, ProcessAPIReply decodes the JSON and ChangeText copies every matching ABText
 * key into the map. SendClick posts the stored id, plus the advertising identifier when asked, to
 * the click endpoint, then opens the target URL. If no id is stored, it opens the URL at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Text;

public class ABTests : MonoBehaviour{

    /// <summary>
    /// Set in Awake, so GetInstance returns null until an ABTests component has awoken; if several
    /// exist, the last one to wake wins.
    /// </summary>
    private static ABTests instance;
    /// <summary>
    /// Every entry starts empty; an empty value makes SendClick skip the click request and open the
    /// URL directly, so nothing is tracked until ChangeText fills the entry from a server reply.
    /// </summary>
    public static Dictionary<ABText, string> listABText = 
        new Dictionary<ABText, string>()
        {
            {ABText.GUITAR_TUNED_TEXT,string.Empty},
            {ABText.GUITAR_TUNED_LINK,string.Empty},
            {ABText.PRIVAREN_BUTTON_1, string.Empty},
            {ABText.PRIVAREN_BUTTON_2, string.Empty},
            {ABText.PRIVAREN_HEADLINE, string.Empty},
            {ABText.PRIVAREN_BENEFIT_1, string.Empty},
            {ABText.PRIVAREN_BENEFIT_2, string.Empty},
            {ABText.PRIVAREN_BENEFIT_3, string.Empty},
            {ABText.PRIVAREN_PERSUASIVE, string.Empty},
            {ABText.PRIVAREN_FEATURED, string.Empty},
            {ABText.SONGS_TEXT, string.Empty},
            {ABText.PRIVAREN_TAB, string.Empty},
            {ABText.FEATURED, string.Empty},
            {ABText.TUNING, string.Empty},
            {ABText.OPEN_TAB, string.Empty},
            {ABText.INTRO, string.Empty},
            {ABText.MADE_BY, string.Empty},
            {ABText.SES, string.Empty},
            {ABText.STES, string.Empty}
        };


    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        var headers = new Dictionary<string, string>();

        // A non-null body makes WWW send a POST rather than a GET; only the body's presence
        // matters here.
        byte[] dataBytes = new byte[10];

        // For any other language no request is made, the map stays empty and every SendClick just
        // opens its URL.
        if (Localization.language == "English")
        {
            StartCoroutine(SendInitRequest("https://api.tuner.example/ab", dataBytes, headers));
        }
    }

    public static ABTests GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Walks every ABText value and looks up its name as a key, so server keys that match no enum
    /// name are ignored; for example {"INTRO":"a","other":"b"} sets only INTRO.
    /// </summary>
    void ChangeText(Dictionary<string, object> config)
    {
        foreach (ABText value in System.Enum.GetValues(typeof(ABText)))
        {
            if (config.ContainsKey(value.ToString()))
            {
                listABText[value] = (string)config[value.ToString()];
            }
        }

    }

    void ProcessAPIReply(string inputJson)
    {
        object decodedObject;
        Dictionary<string, object> decoded = null;
        // Stays 0 unless decoding succeeds, so malformed JSON, a non-object top level or a missing
        // "status" leaves all texts unchanged.
        int statusCode = 0;
        // Any exception from parsing or Convert.ToInt32 is swallowed and statusCode keeps its last
        // value, which blocks the update.
        try
        {
            decodedObject = Json.Deserialize(inputJson);
            if (decodedObject != null)
            {
                decoded = decodedObject as Dictionary<string, object>;
                if (decoded != null)
                {
                    if (decoded.ContainsKey("status"))
                    {
                        statusCode = System.Convert.ToInt32(decoded["status"]);
                    }
                }
            }
        }
        catch { }

        // The status is read from the JSON body, not the HTTP response; the whole decoded object,
        // including "status", is passed on.
        if (statusCode == 200)
        {
            ChangeText(decoded);
        }
    }

    public void SendClick(ABText _abText, string secondUrl, bool withMedium)
    {
        // A non-empty entry means the server supplied an id for this text, so the click is
        // reported before the link opens.
        if (!string.IsNullOrEmpty(listABText[_abText]))
        {
            var headers = new Dictionary<string, string>();
            Dictionary<string, string> data = new Dictionary<string, string>();

            headers["Content-Type"] = "application/json";

            data["id"] = listABText[_abText];

            // The medium and identifier fields are added only when withMedium is set and an id is
            // found; GetAdvertisingId can return the literal string "null", which still counts as
            // non-empty.
            if (withMedium)
            {
                string advertisingId = InstallTracker.GetAdvertisingId();
                if (!string.IsNullOrEmpty(advertisingId))
                {
                    data["medium"] = _abText.ToString();
                    data["identifier"] = advertisingId;
                }
            }

            string request = Json.Serialize(data);

            byte[] dataBytes = Encoding.UTF8.GetBytes(request);

            StartCoroutine(SendClickRequest("https://api.tuner.example/click", dataBytes, headers, secondUrl));
        }
        else
        {
            Application.OpenURL(secondUrl);
        }
    }

    /// <summary>
    /// The second URL opens once the request completes, whether or not it failed, and only after
    /// the WWW object is disposed.
    /// </summary>
    IEnumerator SendClickRequest(string url, byte[] dataBytes, Dictionary<string, string> headers, string secondUrl)
    {
        using (WWW www = new WWW(url, dataBytes, headers))
        {
            if (www == null)
            {
                yield break;
            }
            yield return www;
        }
        Application.OpenURL(secondUrl);
    }

    IEnumerator SendInitRequest(string url, byte[] dataBytes, Dictionary<string, string> headers)
    {
        using (WWW www = new WWW(url, dataBytes, headers))
        {
            if (www == null)
            {
                yield break;
            }
            yield return www;
            // A transport error skips parsing, so the texts stay as they were.
            if (www.error == null)
            {
                ProcessAPIReply(www.text);
            }
        }
    }
}
