/*
 * Shows a numbered badge for each menu entry whose items have not been opened yet, and limits
 * which badges appear in each app session through a shared rotation. Seen flags live in static
 * fields that FirstTime loads from the "Voice" pref and Save rewrites. Recalculate saves a flag
 * and raises hotSpotsRecalculate, so every enabled badge reruns ChangeNumber. ChangeNumber first
 * runs CheckDots, which walks the rotation at most once per session for each badge and may hide
 * it, then counts the unseen items for the badge's id. The rotation step is kept in static fields
 * and written to prefs whenever a badge is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 108,114

public class HotSpotChecker : MonoBehaviour
{
    private const int Max = 7;

    public Text hotSpotText;

    /// <summary>
    /// Raised by Recalculate. Badges subscribe in OnEnable and leave in OnDisable, so a disabled
    /// badge is not refreshed.
    /// </summary>
    public static event Action hotSpotsRecalculate;

    /// <summary>
    /// Seen flag for games: 0 while unseen and 1 after Save(Games). The badge shows 1 minus the
    /// flag.
    /// </summary>
    private static int gamesRedDot;

    /// <summary>
    /// Two seen flags: index 0 is Metronome and index 1 is Library. The array is null until
    /// FirstTime allocates it.
    /// </summary>
    private static int[] toolsRedDots;

    /// <summary>
    /// Seen flag for the Privaren badge, stored at index 4 of the pref list.
    /// </summary>
    private static int privarenRedDots;

    /// <summary>
    /// Seen flag for the Songs badge, stored at index 5 of the pref list.
    /// </summary>
    private static int skillTestRedDots;

    public RedDots id = RedDots.Games;

    /// <summary>
    /// Sentinel below any session count, including the -1 default, so the first CheckDots on each
    /// instance runs the rotation.
    /// </summary>
    private int currentSession = -10;

    /// <summary>
    /// Rotation step shared by every badge. It goes Empty, Tools, Songs, Privaren, Games, and is
    /// written to prefs only from OnDestroy.
    /// </summary>
    private static string nextDotToShow = "Empty";

    /// <summary>
    /// Session count whose starting rotation step is held in sessionStartDot.
    /// </summary>
    private static int loadedSession = -10;

    /// <summary>
    /// Rotation step read from prefs at the start of loadedSession.
    /// </summary>
    private static string sessionStartDot = "Empty";

    private void OnEnable()
    {
        hotSpotsRecalculate += ChangeNumber;
    }

    private void OnDisable()
    {
        hotSpotsRecalculate -= ChangeNumber;
    }

    private void OnDestroy()
    {
        // Persists the rotation step; CheckDots reads it back at the start of the next session.
        PlayerPrefs.SetString("nextDotToShow", nextDotToShow);
        PlayerPrefs.Save();
    }

    private static void SaveRedDotProgress(string dot)
    {
        nextDotToShow = dot;
    }

    /// <summary>
    /// Maps a badge id to a fixed integer, with -100 for any id not listed. Songs is the only case
    /// that depends on I.B(), giving 25 or -25.
    /// </summary>
    public static int Converter(RedDots redDot)
    {
        switch (redDot)
        {
            case RedDots.Songs:
                return I.B() ? 25 : -25;
            case RedDots.Privaren:
                return 20;
            case RedDots.Metronome:
                return 10;
            case RedDots.Library:
                return 15;
            case RedDots.Games:
                return 12;
            case RedDots.Tools:
                return -2;
            default:
                return -100;
        }
    }

    /// <summary>
    /// Loads the seen flags from the comma list "Voice". Index 0 is unused here; 1 and 2 are tools,
    /// 3 games, 4 privaren, 5 songs. Missing or non-numeric parts read as 0, meaning unseen. Must
    /// run before any badge's ChangeNumber, since toolsRedDots is null until then.
    /// </summary>
    public static void FirstTime()
    {
        int[] values = new int[6];
        string[] parts = PlayerPrefs.GetString("Voice", "0,0,0,0,0,0").Split(",".ToCharArray());
        for (int i = 0; i < parts.Length; i++)
        {
            int.TryParse(parts[i], out values[i]);
        }
        skillTestRedDots = values[5];
        if (!I.B())
        {
            values[5] = 1;
        }
        gamesRedDot = values[3];
        privarenRedDots = values[4];
        // Allocated anew on every call, so calling FirstTime again reloads both tool flags from
        // prefs.
        toolsRedDots = new int[2];
        toolsRedDots[0] = values[1];
        toolsRedDots[1] = values[2];
    }

    /// <summary>
    /// Marks one item seen, then rewrites all six slots in the FirstTime order, with slot 0 fixed
    /// at 1. Ids without a case, such as Tools, change nothing but still rewrite the pref. It reads
    /// toolsRedDots, so FirstTime must already have run. Example: with nothing seen, Save(Library)
    /// stores "1,0,1,0,0,0".
    /// </summary>
    public static void Save(RedDots redDot)
    {
        switch (redDot)
        {
            case RedDots.Games:
                gamesRedDot = 1;
                break;
            case RedDots.Privaren:
                privarenRedDots = 1;
                break;
            case RedDots.Songs:
                skillTestRedDots = 1;
                break;
            case RedDots.Metronome:
                toolsRedDots[0] = 1;
                break;
            case RedDots.Library:
                toolsRedDots[1] = 1;
                break;
        }
        PlayerPrefs.SetString("Voice", "1," + toolsRedDots[0] + "," + toolsRedDots[1] + "," + gamesRedDot + "," + privarenRedDots + "," + skillTestRedDots);
        PlayerPrefs.Save();
    }

    private void Start()
    {
        ChangeNumber();
    }

    /// <summary>
    /// The save comes first, so every ChangeNumber that runs from the event reads the new flag. The
    /// null check skips the raise when no badge is subscribed.
    /// </summary>
    public static void Recalculate(RedDots redDot)
    {
        HotSpotChecker.Save(redDot);
        if (HotSpotChecker.hotSpotsRecalculate != null)
        {
            HotSpotChecker.hotSpotsRecalculate();
        }
    }

    /// <summary>
    /// Runs once per session for each instance. sessionCount comes from prefs and defaults to -1,
    /// and currentSession is then set one past it. For example, sessionCount 3 sets currentSession
    /// to 4, and later calls return at once until sessionCount exceeds 4.
    /// </summary>
    private void CheckDots()
    {
        int sessionCount = PlayerPrefs.GetInt("sessionCount", -1);
        if (this.currentSession >= sessionCount)
        {
            return;
        }
        this.currentSession = sessionCount + 1;
        // Only the first badge to run in a session reads the pref. Later badges reuse
        // sessionStartDot, so each one starts from the same step even though earlier badges have
        // already advanced nextDotToShow.
        if (HotSpotChecker.loadedSession != sessionCount)
        {
            HotSpotChecker.loadedSession = sessionCount;
            HotSpotChecker.sessionStartDot = PlayerPrefs.GetString("nextDotToShow", "Empty");
        }
        HotSpotChecker.nextDotToShow = HotSpotChecker.sessionStartDot;
        // Step Empty: the next step becomes Tools, and every badge is hidden for this session
        // whatever its count.
        if (HotSpotChecker.nextDotToShow == "Empty")
        {
            HotSpotChecker.nextDotToShow = "Tools";
            HotSpotChecker.SaveRedDotProgress(HotSpotChecker.nextDotToShow);
            this.hotSpotText.transform.parent.gameObject.SetActive(false);
            return;
        }
        // Each step advances nextDotToShow before testing its own flags. If the step's items are
        // all seen, control falls through to the next step in the same call. Otherwise badges
        // outside the allowed set are hidden and the walk stops. Example: starting at Tools with
        // both tools seen and Songs unseen, the walk ends at Privaren, and only the tool and Songs
        // badges stay visible.
        if (HotSpotChecker.nextDotToShow == "Tools")
        {
            HotSpotChecker.nextDotToShow = "Songs";
            HotSpotChecker.SaveRedDotProgress(HotSpotChecker.nextDotToShow);
            if (HotSpotChecker.toolsRedDots[0] == 0 || HotSpotChecker.toolsRedDots[1] == 0)
            {
                if (this.id != RedDots.Metronome && this.id != RedDots.Library && this.id != RedDots.Tools)
                {
                    this.hotSpotText.transform.parent.gameObject.SetActive(false);
                }
                return;
            }
        }
        // The allowed set grows by one id per step: first the tool badges, then Songs, then
        // Privaren.
        if (HotSpotChecker.nextDotToShow == "Songs")
        {
            HotSpotChecker.nextDotToShow = "Privaren";
            HotSpotChecker.SaveRedDotProgress(HotSpotChecker.nextDotToShow);
            if (HotSpotChecker.skillTestRedDots == 0)
            {
                if (this.id != RedDots.Metronome && this.id != RedDots.Library && this.id != RedDots.Tools && this.id != RedDots.Songs)
                {
                    this.hotSpotText.transform.parent.gameObject.SetActive(false);
                }
                return;
            }
        }
        // A Games step matches none of these tests, so nothing is hidden and the step stays Games
        // in later sessions. The same happens when every earlier step falls through.
        if (HotSpotChecker.nextDotToShow == "Privaren")
        {
            HotSpotChecker.nextDotToShow = "Games";
            HotSpotChecker.SaveRedDotProgress(HotSpotChecker.nextDotToShow);
            if (HotSpotChecker.privarenRedDots == 0)
            {
                if (this.id != RedDots.Metronome && this.id != RedDots.Library && this.id != RedDots.Tools && this.id != RedDots.Songs && this.id != RedDots.Privaren)
                {
                    this.hotSpotText.transform.parent.gameObject.SetActive(false);
                }
                return;
            }
        }
    }

    /// <summary>
    /// The badge value is the number of unseen items behind its id. Tools sums both tool slots:
    /// Metronome seen and Library unseen gives 2 - 1 = 1. A count of 0, or an id with no branch,
    /// hides the parent, and nothing in this class shows it again.
    /// </summary>
    private void ChangeNumber()
    {
        this.CheckDots();
        int count = 0;
        if (this.id == RedDots.Games)
        {
            count = 1 - HotSpotChecker.gamesRedDot;
        }
        else if (this.id == RedDots.Tools)
        {
            int seenTools = 0;
            for (int i = 0; i < 2; i++)
            {
                seenTools += HotSpotChecker.toolsRedDots[i];
            }
            count = 2 - seenTools;
        }
        else if (this.id == RedDots.Metronome)
        {
            count = 1 - HotSpotChecker.toolsRedDots[0];
        }
        else if (this.id == RedDots.Library)
        {
            count = 1 - HotSpotChecker.toolsRedDots[1];
        }
        else if (this.id == RedDots.Songs)
        {
            count = 1 - HotSpotChecker.skillTestRedDots;
        }
        else if (this.id == RedDots.Privaren)
        {
            count = 1 - HotSpotChecker.privarenRedDots;
        }
        else
        {
            count = 0;
        }
        if (count > 0)
        {
            this.hotSpotText.text = count.ToString();
        }
        else
        {
            this.hotSpotText.transform.parent.gameObject.SetActive(false);
        }
    }
}
