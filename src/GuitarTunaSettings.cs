using Drasaren.WelEvaluator;
using UnityEngine;
/// <summary>
/// Holds the user's preferences for the session. Awake loads them once and migrates older stored
/// layouts into the current keys.
/// </summary>
public class GuitarTunaSettings : SingletonBehaviour<GuitarTunaSettings>
{
    public static readonly string AppVersion = "4.0.4";
    /// <summary>
    /// This is fixed at true for every instance.
    /// </summary>
    public readonly bool ConventionSharp=true;
    public static readonly string Platform = "android";
    public TuningsAndInstruments.Instrument tunerInstrument { get; set; }
    public string tuningName { get; set; }
    public bool acousticHeadstock { get; set; }
    public int calibrateHz { get; set; }
    public int[] metronomeRhythm { get; set; }
    public int metronomeBPM { get; set; }
    public bool flat { get; set; }
    public bool showColorInfo { get; set; }
    public bool privarenRotation { get; set; }
    public TuningsAndInstruments.Instrument libraryInstrument { get; set; }
    public TuningsAndInstruments.Instrument songsInstrument { get; set; }
    public Tuner2.Convention conventionLanguage { get; set; }
    public int sessionCount { get; set; }
    public bool firstTime { get; set; }

    public bool firstTimeAutoButttonPressed { get; set; }
    public bool firstTimeAlternativeTuning { get; set; }
    public bool firstTimeUkulele { get; set; }

    public bool firstTimeCava { get; set; }
    public bool firstTimeBass { get; set; }
    public bool firstTime12Guitar { get; set; }
    public bool rightHand { get; set; }
    public bool autoMode { get; set; }
    public bool muteSound { get; set; }
    public bool notification { get; set; }
    public bool proAccuracy { get; set; }
    public bool tutorialPro { get; set; }

    public int isRate { get; set; }
    public int tunedYS { get; set; }

    public int ratePrevious { get; set; }
    public int tunedPrevious { get; set; }

    public bool showCarosel { get; set; }
    public int AbTestGroup { get;private set; }
    void Awake()
    {
        RegisterSingleton();
        // autoMode is not read from storage, so it starts on for every session.
        autoMode = true;
        // This must be allocated before ReadCheckSession. The parse at the end writes into its two
        // elements in place.
        metronomeRhythm = new int[2] { 4, 4};
        ReadCheckSession();
    }

    void OnDestroy()
    {
        UnregisterSingleton();
    }


    /// <summary>
    /// This writes to PlayerPrefs only. Nothing reaches disk until Save is called.
    /// </summary>
    public static void SaveString(string A, string B)
    {
        PlayerPrefs.SetString(A, B);
    }

    public static void SaveInt(string A, int B)
    {
        PlayerPrefs.SetInt(A, B);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }
    /// <summary>
    /// B is returned when key A does not exist.
    /// </summary>
    public static string GetString(string A,string B)
    {
        return PlayerPrefs.GetString(A, B);
    }

    /// <summary>
    /// B is returned when key A does not exist.
    /// </summary>
    public static int GetInt(string A, int B)
    {
        return PlayerPrefs.GetInt(A, B);
    }

    public static bool IsKey(string A)
    {
        // This logs an error on every call but still returns the HasKey result.
        Debug.LogError("PlayerPrefs.HasKey does not work. Don't use it");
        return PlayerPrefs.HasKey(A);
    }

   

    void ReadCheckSession()
    {
        // A stored 0 means no group has been assigned yet. Valid groups are 1..3, and once stored
        // the group is reused on every later launch.
        AbTestGroup = PlayerPrefs.GetInt("ABT1", 0);
        // Only English-language devices are split randomly. Every other device is pinned to group
        // 1, so groups 2 and 3 only ever contain English users.
        if(AbTestGroup == 0 && Application.systemLanguage.ToString()=="English")
        {
            System.Random rnd = new System.Random();
            // Next(1, 100) returns 1..99, so each group below gets 33 of the 99 values: 1..33 → 1,
            // 34..66 → 2, 67..99 → 3.
            AbTestGroup=rnd.Next(1, 100);
            if (AbTestGroup < 34)
                AbTestGroup = 1;
            else if (AbTestGroup < 67)
                AbTestGroup = 2;
            else
                AbTestGroup = 3;
            PlayerPrefs.SetInt("ABT1", AbTestGroup);
        }
        else if(AbTestGroup==0)
        {
            AbTestGroup = 1;
            PlayerPrefs.SetInt("ABT1", AbTestGroup);
        }

        // A "Midi" key is present only in data from the older storage format. In that case the
        // current tuning name lives under "CurrentTuningSet" rather than "T0".
        if(PlayerPrefs.GetString("Midi","-100")!="-100")
            tuningName = PlayerPrefs.GetString("CurrentTuningSet", TuningsAndInstruments.DefaultGuitarTuning);
        else
            tuningName = PlayerPrefs.GetString("T0", TuningsAndInstruments.DefaultGuitarTuning);

        // An empty or one-character name is treated as unusable. The three tuning slots are
        // rebuilt with their defaults and the old-format keys are dropped.
        if (tuningName.Length<=1)
        {
            tuningName = TuningsAndInstruments.DefaultGuitarTuning;
            PlayerPrefs.SetString("T0", tuningName);
            // Each M slot holds twelve comma-separated values. Only the first four or six are
            // used, and the rest are padded with zeros, so the list length stays fixed at twelve.
            PlayerPrefs.SetString("M0", "40,45,50,55,59,64,0,0,0,0,0,0");

            PlayerPrefs.SetString("T1", "d2a_ukul_");
            PlayerPrefs.SetString("M1", "67,60,64,69,0,0,0,0,0,0,0,0");

            PlayerPrefs.SetString("T2", "f2a_bass4_");
            PlayerPrefs.SetString("M2", "28,33,38,43,0,0,0,0,0,0,0,0");

            PlayerPrefs.DeleteKey("CurrentTuningSet");
            PlayerPrefs.DeleteKey("Midi");

            PlayerPrefs.Save();
        }

        libraryInstrument = TuningsAndInstruments.Instrument.Guitar;
        songsInstrument = TuningsAndInstruments.Instrument.Guitar;

        // With no stored count this starts from 0, so the first launch records 1. The count is
        // written back immediately.
        sessionCount = PlayerPrefs.GetInt("sessionCount");
        sessionCount++;
        PlayerPrefs.SetInt("sessionCount", sessionCount);

        // This defaults to right-handed. Only a stored 1 counts as right hand; any other stored
        // value means left.
        rightHand = PlayerPrefs.GetInt("RightHand", 1) == 1;
        muteSound = PlayerPrefs.GetInt("MuteTuner", 0) != 0;

        firstTimeAutoButttonPressed = PlayerPrefs.GetInt("autoFirstTime", 0) != 0;
        firstTimeAlternativeTuning = PlayerPrefs.GetInt("alternativeFirstTime", 0) != 0;
        firstTimeUkulele = PlayerPrefs.GetInt("ukuleleFirstTime", 0) != 0;
        firstTimeCava = PlayerPrefs.GetInt("cavaFirstTime", 0) != 0;
        firstTime12Guitar = PlayerPrefs.GetInt("guitar12FirstTime", 0) != 0;
        firstTimeBass= PlayerPrefs.GetInt("bassFirstTime", 0) != 0;
        

        tutorialPro = PlayerPrefs.GetInt("TutorialPro", 0) != 0;
        isRate = PlayerPrefs.GetInt("Rated", 0);
        tunedYS = PlayerPrefs.GetInt("TunedYS", 0);

        // -5 is the value used when nothing has been stored yet.
        ratePrevious = PlayerPrefs.GetInt("RatePreviousTime", -5);
        tunedPrevious = PlayerPrefs.GetInt("TunedPreviousTime", -5);

        notification = PlayerPrefs.GetInt("Notification", 1) != 0;
        proAccuracy = PlayerPrefs.GetInt("ProAccuracy", 0) != 0;

        acousticHeadstock = PlayerPrefs.GetInt("AcousticGuitar", 1) != 0;
        // The stored integer is cast straight to the enum without a range check.
        conventionLanguage = (Tuner2.Convention)PlayerPrefs.GetInt("NamingConvention", 0);

        // This defaults to 440 when nothing is stored.
        calibrateHz = PlayerPrefs.GetInt("CalibrateHz", 440);
        metronomeBPM = PlayerPrefs.GetInt("BPM", 120);
        privarenRotation = PlayerPrefs.GetInt("RotateDiagCL", 0) == 1;
        showColorInfo = PlayerPrefs.GetInt("FingeringCL", 1) == 1;
        // The stored flag is inverted. A missing key or a stored 0 means the carousel is shown.
        showCarosel= PlayerPrefs.GetInt("showCarosel", 0) == 0;
        PlayerPrefs.Save();
        
    
        // A missing "v4" marker resets the current tuning and all three T/M slots to defaults,
        // whatever was stored before. It also deletes "Midi" and "CurrentTuningSet" before the
        // conversion blocks below run.
        if (PlayerPrefs.GetString("v4", "-100") == "-100")
        {

            PlayerPrefs.SetString("v4", "1");
            tuningName = TuningsAndInstruments.DefaultGuitarTuning;
            PlayerPrefs.SetString("T0", TuningsAndInstruments.DefaultGuitarTuning);
            PlayerPrefs.SetString("M0", "40,45,50,55,59,64,0,0,0,0,0,0");

            PlayerPrefs.SetString("T1", "d2a_ukul_");
            PlayerPrefs.SetString("M1", "67,60,64,69,0,0,0,0,0,0,0,0");

            PlayerPrefs.SetString("T2", "f2a_bass4_");
            PlayerPrefs.SetString("M2", "28,33,38,43,0,0,0,0,0,0,0,0");

            PlayerPrefs.DeleteKey("CurrentTuningSet");
            PlayerPrefs.DeleteKey("Midi");

            PlayerPrefs.Save();
        }

        if (PlayerPrefs.GetInt("Metronome1", -100) != -100)
        {
            // The two old integers become one "beats,unit" string, with 4 as the default for each.
            PlayerPrefs.SetString("Metronome", "" + PlayerPrefs.GetInt("Metronome1", 4) + "," + PlayerPrefs.GetInt("Metronome2", 4));
            // This is saved before the old keys are deleted, so the combined value is persisted
            // first.
            PlayerPrefs.Save();
            PlayerPrefs.DeleteKey("Metronome1");
            PlayerPrefs.DeleteKey("Metronome2");
        }

        // "4,4" is used when nothing is stored. Only the first two comma-separated fields are
        // read.
        string[] rhythms = PlayerPrefs.GetString("Metronome","4,4").Split(",".ToCharArray());

        // TryParse leaves 0 in an element when its field is not a number.
        for(int i=0;i<2;i++)
        int.TryParse(rhythms[i], out metronomeRhythm[i]);

        // v350 is set on the first pass. On every later launch the method returns here, so
        // everything below runs on that one launch only.
        if (PlayerPrefs.GetInt("v350", 0) == 0)
            PlayerPrefs.SetInt("v350", 1);
        else
            return;

        PlayerPrefs.DeleteKey("Game1Click");
        PlayerPrefs.DeleteKey("Game2Click");
        PlayerPrefs.DeleteKey("Game3Click");
        PlayerPrefs.DeleteKey("Game4Click");
        PlayerPrefs.DeleteKey("Game5Click");
        PlayerPrefs.DeleteKey("Game7Click");
        PlayerPrefs.DeleteKey("Game6Click");

        PlayerPrefs.DeleteKey("GameYSClick");
        PlayerPrefs.DeleteKey("GamesClick");
        PlayerPrefs.DeleteKey("SkillTestClick");
        PlayerPrefs.DeleteKey("PrivarenClick");

        PlayerPrefs.DeleteKey("ToolsMetronome");
        PlayerPrefs.DeleteKey("ToolsLibrary");

        //convert 3.3 tuning
        if (PlayerPrefs.GetString("Midi", "-100") != "-100")
        {
            if(tuningName== TuningsAndInstruments.DefaultGuitarTuning)
            {
                PlayerPrefs.SetString("T0", tuningName);
                PlayerPrefs.SetString("M0", PlayerPrefs.GetString("Midi"));

                PlayerPrefs.SetString("T1", "d2a_ukul_");
                PlayerPrefs.SetString("M1", "67,60,64,69,0,0,0,0,0,0,0,0");

                PlayerPrefs.SetString("T2", "f2a_bass4_");
                PlayerPrefs.SetString("M2", "28,33,38,43,0,0,0,0,0,0,0,0");
            }
            else
            {
                PlayerPrefs.SetString("T0", tuningName);
                PlayerPrefs.SetString("M0", PlayerPrefs.GetString("Midi"));

                // This avoids putting the same tuning into two slots. If the user's tuning is
                // already the ukulele default, slot 1 gets the guitar default instead.
                if (tuningName != "d2a_ukul_")
                {
                    PlayerPrefs.SetString("T1", "d2a_ukul_");
                    PlayerPrefs.SetString("M1", "67,60,64,69,0,0,0,0,0,0,0,0");
                }
                else
                {
                    PlayerPrefs.SetString("T1", TuningsAndInstruments.DefaultGuitarTuning);
                    PlayerPrefs.SetString("M1", "40,45,50,55,59,64,0,0,0,0,0,0");
                }

                // The same rule applies to the bass default and slot 2.
                if (tuningName != "f2a_bass4_")
                {
                    PlayerPrefs.SetString("T2", "f2a_bass4_");
                    PlayerPrefs.SetString("M2", "28,33,38,43,0,0,0,0,0,0,0,0");
                }
                else
                {
                    PlayerPrefs.SetString("T2", TuningsAndInstruments.DefaultGuitarTuning);
                    PlayerPrefs.SetString("M2", "40,45,50,55,59,64,0,0,0,0,0,0");
                }
            }


            PlayerPrefs.DeleteKey("Midi");
            PlayerPrefs.DeleteKey("CurrentTuningSet");

            PlayerPrefs.Save();
        }
        
        // A missing M1 means the slots were never written. They get defaults here, and T0 keeps
        // the current tuning name.
        if (PlayerPrefs.GetString("M1", "-1000")=="-1000")
        {
            PlayerPrefs.SetString("T0", tuningName);
            PlayerPrefs.SetString("M0", "40,45,50,55,59,64,0,0,0,0,0,0");

            PlayerPrefs.SetString("T1", "d2a_ukul_");
            PlayerPrefs.SetString("M1", "67,60,64,69,0,0,0,0,0,0,0,0");

            PlayerPrefs.SetString("T2", "f2a_bass4_");
            PlayerPrefs.SetString("M2", "28,33,38,43,0,0,0,0,0,0,0,0");
        }
        
        if (PlayerPrefs.GetInt("High_Score_0_0_game_1", -100) != -100)
        {
            // Twelve per-level integer scores are folded into one comma-separated string per game.
            // Any missing level becomes 0, for example "120,0,0,…,0" with twelve entries.
            PlayerPrefs.SetString("HS_1", PlayerPrefs.GetInt("High_Score_0_0_game_1" , 0) 
                                            + "," + PlayerPrefs.GetInt("High_Score_1_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_2_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_3_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_4_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_5_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_6_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_7_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_8_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_9_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_10_0_game_1", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_11_0_game_1", 0)
                                            );

            PlayerPrefs.SetString("HS_2", PlayerPrefs.GetInt("High_Score_0_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_1_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_2_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_3_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_4_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_5_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_6_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_7_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_8_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_9_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_10_0_game_2", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_11_0_game_2", 0)
                                            );

            PlayerPrefs.SetString("HS_3", PlayerPrefs.GetInt("High_Score_0_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_1_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_2_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_3_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_4_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_5_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_6_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_7_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_8_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_9_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_10_0_game_3", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_11_0_game_3", 0)
                                            );

            PlayerPrefs.SetString("HS_4", PlayerPrefs.GetInt("High_Score_0_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_1_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_2_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_3_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_4_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_5_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_6_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_7_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_8_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_9_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_10_0_game_4", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_11_0_game_4", 0)
                                            );

            PlayerPrefs.SetString("HS_5", PlayerPrefs.GetInt("High_Score_0_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_1_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_2_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_3_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_4_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_5_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_6_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_7_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_8_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_9_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_10_0_game_5", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_11_0_game_5", 0)
                                            );

            PlayerPrefs.SetString("HS_6", PlayerPrefs.GetInt("High_Score_0_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_1_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_2_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_3_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_4_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_5_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_6_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_7_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_8_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_9_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_10_0_game_6", 0)
                                            + "," + PlayerPrefs.GetInt("High_Score_11_0_game_6", 0)
                                            );


            // This removes the old per-key layout. It covers 12 packs × 7 games for star keys and
            // 12 × 6 × 7 for score keys. Game 0 and score variants 1..5 are deleted without being
            // carried over.
            for(int i = 0; i < 12; i++)
            {
                PlayerPrefs.DeleteKey("Star_Pack_" + i + "_max_game_0");
                PlayerPrefs.DeleteKey("Star_Pack_" + i + "_max_game_1");
                PlayerPrefs.DeleteKey("Star_Pack_" + i + "_max_game_2");
                PlayerPrefs.DeleteKey("Star_Pack_" + i + "_max_game_3");
                PlayerPrefs.DeleteKey("Star_Pack_" + i + "_max_game_4");
                PlayerPrefs.DeleteKey("Star_Pack_" + i + "_max_game_5");
                PlayerPrefs.DeleteKey("Star_Pack_" + i + "_max_game_6");

                PlayerPrefs.DeleteKey("High_Score_" + i + "_0_game_0");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_0_game_1");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_0_game_2");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_0_game_3");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_0_game_4");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_0_game_5");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_0_game_6");

                PlayerPrefs.DeleteKey("High_Score_" + i + "_1_game_0");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_1_game_1");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_1_game_2");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_1_game_3");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_1_game_4");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_1_game_5");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_1_game_6");

                PlayerPrefs.DeleteKey("High_Score_" + i + "_2_game_0");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_2_game_1");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_2_game_2");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_2_game_3");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_2_game_4");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_2_game_5");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_2_game_6");

                PlayerPrefs.DeleteKey("High_Score_" + i + "_3_game_0");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_3_game_1");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_3_game_2");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_3_game_3");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_3_game_4");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_3_game_5");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_3_game_6");

                PlayerPrefs.DeleteKey("High_Score_" + i + "_4_game_0");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_4_game_1");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_4_game_2");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_4_game_3");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_4_game_4");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_4_game_5");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_4_game_6");

                PlayerPrefs.DeleteKey("High_Score_" + i + "_5_game_0");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_5_game_1");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_5_game_2");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_5_game_3");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_5_game_4");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_5_game_5");
                PlayerPrefs.DeleteKey("High_Score_" + i + "_5_game_6");
            }
        }

        if(PlayerPrefs.GetString("Star_Pack_100_max_game_1", "-100") != "-100")
        {
            PlayerPrefs.DeleteKey("Star_Pack_100_max_game_1");
            PlayerPrefs.DeleteKey("Star_Pack_100_max_game_2");
            PlayerPrefs.DeleteKey("Star_Pack_100_max_game_3");
            PlayerPrefs.DeleteKey("Star_Pack_100_max_game_4");
            PlayerPrefs.DeleteKey("Star_Pack_100_max_game_5");
            PlayerPrefs.DeleteKey("Star_Pack_100_max_game_6");
        }

        // The conversion runs if any of the three old custom tunings has a first note stored.
        if (PlayerPrefs.GetInt("CustomT_0_Midi0", -100) != -100 || PlayerPrefs.GetInt("CustomT_1_Midi0", -100) != -100 || PlayerPrefs.GetInt("CustomT_2_Midi0", -100) != -100)
        {
            for(int i = 0; i < 3; i++)
            {
                // A slot without a stored name becomes "empty".
                PlayerPrefs.SetString("CT_" + i + "_Name", PlayerPrefs.GetString("CustomT_" + i + "_Name", "empty"));
                // Missing notes fall back to the default guitar values. Six zeros pad the list to
                // twelve entries, so it matches the T/M slot layout.
                PlayerPrefs.SetString("CT_" + i + "_Midi", "" + PlayerPrefs.GetInt("CustomT_" + i + "_Midi0", 40)
                                                                 + "," + PlayerPrefs.GetInt("CustomT_" + i + "_Midi1", 45)
                                                                 + "," + PlayerPrefs.GetInt("CustomT_" + i + "_Midi2", 50)
                                                                 + "," + PlayerPrefs.GetInt("CustomT_" + i + "_Midi3", 55)
                                                                 + "," + PlayerPrefs.GetInt("CustomT_" + i + "_Midi4", 59)
                                                                 + "," + PlayerPrefs.GetInt("CustomT_" + i + "_Midi5", 64)
                                                                 + ",0,0,0,0,0,0");
            }

            for(int i = 0; i < 4; i++)
            {
                // The index runs from -1 to 2 here, so the keys deleted are those numbered -1, 0,
                // 1 and 2.
                PlayerPrefs.DeleteKey("CustomT_" + (i - 1) + "_Name");
                PlayerPrefs.DeleteKey("CustomT_" + (i - 1) + "_Midi0");
                PlayerPrefs.DeleteKey("CustomT_" + (i - 1) + "_Midi1");
                PlayerPrefs.DeleteKey("CustomT_" + (i - 1) + "_Midi2");
                PlayerPrefs.DeleteKey("CustomT_" + (i - 1) + "_Midi3");
                PlayerPrefs.DeleteKey("CustomT_" + (i - 1) + "_Midi4");
                PlayerPrefs.DeleteKey("CustomT_" + (i - 1) + "_Midi5");
            }
        }
        // The chord-set conversion runs if any of the nine sets has a stored name in position 0.
        if (PlayerPrefs.GetString("CMG_0_0_Name", "-100") != "-100" || PlayerPrefs.GetString("CMG_1_0_Name", "-100") != "-100" || PlayerPrefs.GetString("CMG_2_0_Name", "-100") != "-100" || PlayerPrefs.GetString("CMG_3_0_Name", "-100") != "-100"
           || PlayerPrefs.GetString("CMG_4_0_Name", "-100") != "-100" || PlayerPrefs.GetString("CMG_5_0_Name", "-100") != "-100" || PlayerPrefs.GetString("CMG_6_0_Name", "-100") != "-100" || PlayerPrefs.GetString("CMG_7_0_Name", "-100") != "-100"
           || PlayerPrefs.GetString("CMG_8_0_Name", "-100") != "-100")
        {
            for(int i = 0; i < 9; i++)
            {
                for(int j = 0; j < 6; j++)
                {
                    // This packs each chord into "name,n1,…,n6,fret". Missing parts become an
                    // empty name or 0, for example "Am,0,1,2,2,0,0,0".
                    PlayerPrefs.SetString("CMG_" + i + "_" + j + "_Chord", "" + PlayerPrefs.GetString("CMG_" + i + "_" + j + "_Name", string.Empty) 
                                                + "," + PlayerPrefs.GetInt("CMG_" + i + "_" + j + "_N_1", 0)
                                                + "," + PlayerPrefs.GetInt("CMG_" + i + "_" + j + "_N_2", 0)
                                                + "," + PlayerPrefs.GetInt("CMG_" + i + "_" + j + "_N_3", 0)
                                                + "," + PlayerPrefs.GetInt("CMG_" + i + "_" + j + "_N_4", 0)
                                                + "," + PlayerPrefs.GetInt("CMG_" + i + "_" + j + "_N_5", 0)
                                                + "," + PlayerPrefs.GetInt("CMG_" + i + "_" + j + "_N_6", 0)
                                                + "," + PlayerPrefs.GetInt("CMG_" + i + "_" + j + "_Fret", 0)); 
                    // The old keys are removed right after each chord is packed. A second pass
                    // therefore finds no CMG_*_0_Name keys and skips the whole block.
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_Name");
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_N_1");
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_N_2");
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_N_3");
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_N_4");
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_N_5");
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_N_6");
                    PlayerPrefs.DeleteKey("CMG_" + i + "_" + j + "_Fret");
                }
            }
        }
        PlayerPrefs.DeleteKey("NewVersion245");
        PlayerPrefs.DeleteKey("NewVersion245TG");
        PlayerPrefs.DeleteKey("V_31");
        PlayerPrefs.DeleteKey("AndroidYS");


        PlayerPrefs.Save();
    }
}
