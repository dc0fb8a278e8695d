// Part of the Player stand-in: the game's first scene built in code (the root Canvas with the
// panels GUIStarterAndLoader holds, the scene's singletons nothing instantiates), and the table of
// prefabs the scripts load from Resources: each path gets the scripts the code expects on it and the
// children it looks up; serialized fields are filled by AutoFill. No art, no layout.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class FirstScene
    {
        /// <summary>Functions the game's animation clips call, by clip name, and when.</summary>
        static readonly (string clip, float time, string function)[] clipEvents =
        {
            ("FlipDiagram", 0.25f, "ChangeDiagram"),
            ("ScaleInOut", 0.5f, "OnEnd"),
            ("EmptyAndroidMenu_Show", 0.2f, "ReadyForSettingsView"),
            ("EmptyAndroidMenu_Show", 0.4f, "MakeItTransparent"),
            ("EmptyAndroidMenu_MakeNonTransparent", 0.4f, "StartScaleDownSettings"),
            ("EmptyAndroidMenu_Hide", 0.4f, "ReadyForDisabling"),
            ("AndroidMainMenuBackShow", 0.1f, "DisableSettingsButton"),
            ("AndroidMainMenuLogoShow", 0.4f, "EnableSettingsButton"),
        };

        public static GameObject Canvas { get; private set; }

        /// <summary>Builds the scene and starts the audio pipeline, as the first scene's load does.</summary>
        public static void Build()
        {
            // The project's Script Execution Order: the exercise runs last, so the gameplay
            // controller sees the song pass its end (and opens the end screen) before the exercise
            // rewinds and stops it.
            EngineSettings.ExecutionOrder[typeof(ExerciseSong)] = 100;
            // Unity keeps animation events on each AnimationClip asset. Here they are listed by
            // clip name in a table of their own, which is cleared first so that building the scene
            // again does not add every event twice.
            Animation.AutoClips = true;
            Animation.ClipEvents.Clear();
            foreach (var e in clipEvents)
            {
                if (!Animation.ClipEvents.TryGetValue(e.clip, out var list)) Animation.ClipEvents[e.clip] = list = new List<AnimationEvent>();
                list.Add(new AnimationEvent { time = e.time, functionName = e.function });
            }
            RegisterPrefabs();

            Scene("Main Camera", typeof(Camera), typeof(AudioListener));
            var synth = Scene("Synthesizer", typeof(GuitarSynthesizer));
            synth.tag = "Synthesizer";
            var synthesizer = synth.GetComponent<GuitarSynthesizer>();
            // Unity would load these clips from imported audio files. Each one here is a silent
            // clip made with AudioClip.Create, so the synthesizer plays nothing audible.
            synthesizer.guitarSamples.soundSamples = new[] { Sample("GuitarE3", 52) };
            synthesizer.ukuleleSamples.soundSamples = new[] { Sample("UkuleleG4", 67) };
            Scene("Settings", typeof(LanguageScript), typeof(GuitarTunaSettings), typeof(SaveShop), typeof(TuningsAndInstruments),
                typeof(FontManager), typeof(FlurryStuff), typeof(FacebookStuff), typeof(MetricsManager), typeof(VideoPlayer),
                typeof(ABTests), typeof(InternetChecker), typeof(Notifications));

            Canvas = new GameObject("Canvas");
            Canvas.SetActive(false);
            Canvas.AddComponent<Canvas>();
            Canvas.AddComponent<GraphicRaycaster>();
            Canvas.AddComponent<MouseTouchPosition>();
            var loader = Canvas.AddComponent<GUIStarterAndLoader>();
            Canvas.AddComponent<TutorialScript>();
            Child(Canvas, "TopPart");   // where the tutorials show
            Child(Canvas, "AndroidPart/Tuning");
            loader.AnimationSpeed = 0f;
            loader.AnimationScale = 1f;
            loader.panel_Background = Panel(Canvas, "Background");
            loader.panel_Fullscreen = Panel(Canvas, "Fullscreen");
            loader.panel_2Parts_Top = Panel(Canvas, "2Parts_Top");
            loader.panel_2Parts_Bottom = Panel(Canvas, "2Parts_Bottom");
            loader.panel_iOS_MainMenu = Panel(Canvas, "iOS_MainMenu");
            loader.panel_Android_TopMainMenu = Panel(ScaledCanvas("TopMenuCanvas"), "Android_TopMainMenu");
            loader.panel_Android_BottomMainMenu = Panel(ScaledCanvas("BottomMenuCanvas"), "Android_BottomMainMenu");
            loader.panel_Android_Settings = Panel(Canvas, "Android_Settings");
            Panel(loader.panel_Android_Settings.gameObject, "Empty");
            loader.panel_Popup = Panel(Canvas, "Popup");
            AutoFill.Fill(Canvas);
            Canvas.SetActive(true);

            LanleTor.ExerciseAudioHost.Initialize();
        }

        /// <summary>An instrument sample: a silent placeholder clip of two seconds at a MIDI note.</summary>
        static InstrumentSoundSample Sample(string name, int midiNote)
        {
            return new InstrumentSoundSample { audioClips = new[] { AudioClip.Create(name, 88200, 1, 44100, false) }, midiNote = midiNote, volume = 1f };
        }

        /// <summary>The backing tracks' samples: one blank placeholder collection plays every
        /// program, another the drums.</summary>
        static void BackingSamples(GameObject root)
        {
            var instruments = root.transform.Find("Instruments").gameObject.AddComponent<InstrumentSampleCollection>();
            instruments.soundSamples = new[] { Sample("Instrument", 60) };
            var drums = root.transform.Find("Drums").gameObject.AddComponent<InstrumentSampleCollection>();
            drums.soundSamples = new[] { Sample("Drums", 38) };
            root.GetComponent<BackgroundTrackSynthesizer>().sampleCollections = new[] { instruments, drums };
        }

        static GameObject Scene(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var type in components) go.AddComponent(type);
            AutoFill.Fill(go);
            go.SetActive(true);
            return go;
        }

        static Transform Panel(GameObject parent, string name)
        {
            var panel = new GameObject(name);
            panel.transform.SetParent(parent.transform, false);
            return panel.transform;
        }

        static GameObject ScaledCanvas(string name)
        {
            var canvas = new GameObject(name);
            canvas.transform.SetParent(Canvas.transform, false);
            canvas.AddComponent<CanvasScaler>();
            return canvas;
        }

        /// <summary>A prefab: a root with the scripts, the named children (paths with '/'), filled.</summary>
        static void Prefab(string path, Type[] components, string[] children = null, Action<GameObject> setUp = null)
        {
            // Unity's Resources.Load returns an asset stored under a Resources folder, while here
            // each path is tied to a builder. Every time the builder runs it makes a new root,
            // adds the children first and the scripts next, then runs setUp before AutoFill.
            // AutoFill skips fields that already hold a value, so what setUp assigns is kept.
            Resources.RegisterPrefab(path, () =>
            {
                var root = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
                if (children != null)
                    foreach (var child in children) Child(root, child);
                foreach (var type in components) root.AddComponent(type);
                setUp?.Invoke(root);
                AutoFill.Fill(root);
                return root;
            });
        }

        /// <summary>A child at a path; a last part "Name:Type" gets that component.</summary>
        static GameObject Child(GameObject root, string path)
        {
            var t = root.transform;
            Type type = null;
            int colon = path.IndexOf(':');
            if (colon >= 0)
            {
                type = typeof(Text).Assembly.GetType("UnityEngine.UI." + path.Substring(colon + 1)) ?? typeof(GUIStarterAndLoader).Assembly.GetType(path.Substring(colon + 1));
                path = path.Substring(0, colon);
            }
            foreach (var part in path.Split('/'))
            {
                var next = t.Find(part);
                if (next == null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            if (type != null && t.gameObject.GetComponent(type) == null) t.gameObject.AddComponent(type);
            return t.gameObject;
        }

        static Type[] Of(params Type[] types) { return types; }

        static void RegisterPrefabs()
        {
            AutoFill.LeftEmpty.Add("GUIStarterAndLoader.shopScript");
            AutoFill.LeftEmpty.Add("CustomTuning.prevNote");
            AutoFill.ArrayLengths["Buttons.buttons"] = 4;
            AutoFill.ArrayLengths["Buttons.gradients"] = 4;
            AutoFill.ArrayLengths["Buttons.correctParticles"] = 4;
            AutoFill.ArrayLengths["Buttons.wrongParticles"] = 4;
            AutoFill.ArrayLengths["Games.stars"] = 3;
            AutoFill.ArrayLengths["LevelsMenu.stars"] = 36;
            AutoFill.ArrayLengths["LevelsMenu.locks"] = 12;
            AutoFill.ArrayLengths["SetsCustomWindow.setNames"] = 9;
            AutoFill.ArrayLengths["Diagram6th.chordName"] = 5;
            AutoFill.ArrayLengths["TuningListItem.notesLetter"] = 9;
            AutoFill.ArrayLengths["MainSongs.songsStars"] = 9;
            AutoFill.ArrayLengths["MainSongs.songsTitle"] = 3;
            AutoFill.ArrayLengths["MainSongs.levelIcon"] = 3;
            AutoFill.ArrayLengths["MainSongs.songsLoadingIcon"] = 4;
            AutoFill.ArrayLengths["TuningListItem.notesObj"] = 9;
            AutoFill.ArrayLengths["TunerSettings.conventions"] = 9;
            AutoFill.ArrayLengths["MainMetronome.lightSmall"] = 4;
            AutoFill.ArrayLengths["MainMetronome.smallLights"] = 12;
            AutoFill.ArrayLengths["YSMainScreen.hearts"] = 10;
            AutoFill.ArrayLengths["YSEndScreen.timingSongs"] = 5;
            AutoFill.ArrayLengths["YSEndScreen.timingSkillText"] = 5;
            AutoFill.ArrayLengths["YSEndScreen.starsSongs"] = 3;
            AutoFill.ArrayLengths["IntroMain.pages"] = 4;
            AutoFill.ArrayLengths["IntroMain.layoutElements"] = 4;
            AutoFill.ArrayLengths["MainPrivaren.layoutElements"] = 3;

            Prefab("GameAnalytics", Of());
            Prefab("Prefabs/ShopChecker", Of(typeof(ShopWindow)));
            Prefab("PrefabsUGUI/MaterialDesingEffect1", Of(typeof(Image)));
            Prefab("PrefabsUGUI/Background/DefaultBackground", Of());
            Prefab("PrefabsUGUI/Background/YSBackground", Of());
            Prefab("PrefabsUGUI/Main/Fullscreen/IntroScreen", Of(typeof(IntroMain)), null, root => Carousel(root, 4));
            Prefab("PrefabsUGUI/Main/Fullscreen/PrivarenScreen", Of(typeof(MainPrivaren)), null, LessonsAppLabels);
            Prefab("PrefabsUGUI/Main/Fullscreen/PrivarenScreenCarousel", Of(typeof(MainPrivaren)), null, root => Carousel(root, 3));
            Prefab("PrefabsUGUI/Main/Fullscreen/InMiniGameScreen", Of(typeof(Games)), null, MiniGameScreen);
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/TunerMain", Of(typeof(TunerHistory), typeof(AudioSource)), null, Headstock);
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/GamesMain", Of(typeof(GamesMenu)));
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/LevelsMain", Of(typeof(LevelsMenu)), null, Closes(AppConstants.SecondaryScreens.Games_Levels));
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/GamesCustomMain", Of(typeof(CustomPackMenu)), null, root =>
            {
                CustomPackScreen(root);
                // It stays under the game type and load screens it opens, and closes with the rest.
                Closes(AppConstants.SecondaryScreens.None)(root);
            });
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/MetronomeMain", Of(typeof(MainMetronome), typeof(AudioSourceMetronome), typeof(AudioBeatTimer)), null, MetronomeDial);
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/SongsMain", Of(typeof(MainSongs)), null, root =>
            {
                var more = Child(root, "moreSongs:Text");
                more.AddComponent<LocalizeUGUI>();
                root.GetComponent<MainSongs>().moreSongs = more.GetComponent<Text>();
            });
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/LibraryMain", Of(typeof(MainLibrary)), null, LibraryScreen);
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/ShopMain", Of(typeof(ShopWindowUI)), null, ShopScreen);
            Prefab("PrefabsUGUI/Main/2Parts_Bottom/ToolsMain", Of(typeof(ToolsMain)));
            foreach (var top in new[] { "TunerTop", "GamesTop", "LevelsTop", "GamesCustomTop", "MetronomeTop", "SongsTop", "LibraryTop" })
                Prefab("PrefabsUGUI/Main/2Parts_Top/" + top, Of());
            Prefab("PrefabsUGUI/Settings/LibrarySettings", Of(typeof(LibrarySettings)));
            Prefab("PrefabsUGUI/Settings/MetronomeSettings", Of(typeof(MetronomeSettings)));
            Prefab("PrefabsUGUI/Settings/TunerSettings", Of(typeof(TunerSettings), typeof(TuningWindowScript)), null, TunerSettingsScreen);
            Prefab("PrefabsUGUI/Settings/GamesCustomLoadSettings", Of(typeof(SetsCustomWindow)), null, root =>
            {
                // One button a pack slot, its label inside.
                root.GetComponent<SetsCustomWindow>().setNames = Enumerable.Range(0, 9).Select(i => Child(root, "Set" + i + "/Name").AddComponent<Text>()).ToArray();
                Closes(AppConstants.SecondaryScreens.Games_CustomLoad)(root);
            });
            Prefab("PrefabsUGUI/Settings/GamesCustomTypeSettings", Of(typeof(GamesCustomWindow)), null, Closes(AppConstants.SecondaryScreens.Games_CustomType));
            Prefab("PrefabsUGUI/Settings/EmptyAndroidSettings", Of(typeof(Animation), typeof(AndroidEmptySettings)), null,
                root => DefaultClip(root.GetComponent<Animation>(), "EmptyAndroidMenu_Show"));
            Prefab("PrefabsUGUI/Songs/LoadingSong", Of(typeof(YSLoadingScreen)));
            Prefab("PrefabsUGUI/Songs/EndSong", Of(typeof(YSEndScreen)), null,
                root =>
                {
                    AutoFill.FillComponent(root.GetComponent<YSEndScreen>(), 3);
                    root.GetComponent<YSEndScreen>().percent.gameObject.AddComponent<AudioSource>();
                });
            Prefab("PrefabsUGUI/Songs/PauseSong", Of(typeof(YSPauseMenu)));
            Prefab("PrefabsUGUI/Songs/PlaySong", Of(typeof(YSMainScreen)), null, root =>
            {
                var screen = root.GetComponent<YSMainScreen>();
                AutoFill.FillComponent(screen, 3);
                foreach (var field in typeof(YSMainScreen).GetFields())
                    if (field.FieldType == typeof(GameObject[]))
                        foreach (GameObject heart in (GameObject[])field.GetValue(screen))
                        {
                            heart.AddComponent<Animation>();
                            heart.AddComponent<LoseHeartAnimation>();
                        }
            });
            // Its animation calls the bar's settings-button events, so it is on the bar's object.
            Prefab("PrefabsUGUI/MainMenu/TopMainMenu_Android", Of(typeof(AndroidTopBarManager), typeof(Animation)));
            Prefab("PrefabsUGUI/MainMenu/BottomMainMenu_Android", Of(), null, BottomMenu);
            Prefab("PrefabsUGUI/MainMenu/BottomMainMenu_iOS", Of());
            Prefab("PrefabsUGUI/MainMenu/TopMainMenu_iOS", Of());
            Prefab("PrefabsUGUI/Popup/Warning", Of(typeof(WarningPopUp)), new[] { "Title:Text", "Text:Text" });
            Prefab("PrefabsUGUI/Popup/YesAndNo", Of(), new[] { "Title:Text", "Text:Text" });
            Prefab("PrefabsUGUI/Popup/PromodeTutorial", Of(typeof(PromodePopup)), new[] { "Title:Text", "Text:Text" });
            Prefab("PrefabsUGUI/Popup/SavePopup", Of(typeof(PopupsWindow)), new[] { "Title:Text", "Text:Text", "InputField/Text:Text" });
            Prefab("PrefabsUGUI/Popup/RateGate", Of(typeof(RateWindow)));
            Prefab("PrefabsUGUI/Popup/YSTuned", Of(typeof(YSTuned)), null, root =>
            {
                AutoFill.FillComponent(root.GetComponent<YSTuned>(), 3);
                root.GetComponent<YSTuned>().text.gameObject.AddComponent<LocalizeUGUI>();
            });
            Prefab("PrefabsUGUI/Popup/FirstTutorial", Of());
            Prefab("PrefabsUGUI/Popup/InstrumentTutorial", Of());
            Prefab("VoiceStuff", Of(typeof(AudioSource), typeof(VoicePlayer)));
            Prefab("BackgroundTrackSynthesizer", Of(typeof(BackgroundTrackSynthesizer)), new[] { "Instruments", "Drums" }, BackingSamples);
            Prefab("YsMainGamePlay", Of(typeof(YSMainGamePlay), typeof(MainGameplayController), typeof(ScoringHandler)), null, GameplayScene);
        }

        /// <summary>The keyboard synth's scene: the listener, and the synth with the keyboard that
        /// plays it and the source its sound goes out through. The synth has no excitation clip, so
        /// it plucks with noise.</summary>
        public static void KeyboardSynth(Type synth)
        {
            new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
            new GameObject("Synth", synth, typeof(KeyboardController), typeof(AudioSource)).GetComponent<AudioSource>().Play();
        }

        /// <summary>A paged carousel: the scroll view with its page count, on a strip below the
        /// page dots that catches the swipes.</summary>
        static void Carousel(GameObject root, int pages)
        {
            var view = Child(root, "snappingScrollView:SnappingScrollView");
            view.GetComponent<SnappingScrollView>().pageCount = pages;
            view.transform.localPosition = new Vector3(0f, -600f, 0f);
            ((RectTransform)view.AddComponent<Image>().transform).sizeDelta = new Vector2(1080f, 600f);
        }

        /// <summary>The lessons app's labels take their texts from the language file, unless the
        /// served copy replaces them.</summary>
        static void LessonsAppLabels(GameObject root)
        {
            var screen = root.GetComponent<MainPrivaren>();
            AutoFill.FillComponent(screen, 3);
            foreach (var label in new[] { screen.firstButtonLabel, screen.secondButtonLabel, screen.headline, screen.item1, screen.item2, screen.item3, screen.persuasive })
                label.gameObject.AddComponent<LocalizeUGUI>();
        }

        /// <summary>A secondary screen hides itself when it is left (MenuDisabler).</summary>
        static Action<GameObject> Closes(AppConstants.SecondaryScreens screen)
        {
            return root => root.AddComponent<MenuDisabler>().secondaryScreen = screen;
        }

        /// <summary>The clip an Animation plays by itself whenever its object is enabled.</summary>
        static void DefaultClip(Animation animation, string clip)
        {
            animation.clip = animation[clip].clip;
        }

        /// <summary>Children named after a field, one a component of the type.</summary>
        static T[] Children<T>(GameObject parent, string field, int count) where T : Component
        {
            return Enumerable.Range(0, count).Select(i => Child(parent, field + i).AddComponent<T>()).ToArray();
        }

        /// <summary>A template row the code clones: under an inactive holder, active itself.</summary>
        static GameObject Template(GameObject root, string name, params Type[] components)
        {
            var holder = Child(root, "Templates");
            holder.SetActive(false);
            var template = Child(root, "Templates/" + name);
            foreach (var type in components) template.AddComponent(type);
            return template;
        }

        /// <summary>The play-along scene: the 3D tab highway with its strings, the camera rig and
        /// the backing-track synthesizer.</summary>
        static void GameplayScene(GameObject root)
        {
            root.tag = "GamePlay";
            var highway = Child(root, "TabBlocks");
            var blocks = highway.AddComponent<TabBlocks>();
            blocks.gtrStringsRef = Child(root, "TabBlocks/Strings").AddComponent<GtrStringObjects>();
            blocks.ballTrajectoryParticles = Child(root, "TabBlocks/Trajectory").transform;
            blocks.ballTrajectoryParticles.gameObject.AddComponent<ParticleSystem>();
            var colors = highway.AddComponent<TabColors>();
            colors.singleNoteColorsByFinger = new[] { Color.white, Color.red, Color.yellow, Color.green, Color.blue };
            colors.pitchClassColors = new[] { Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta, Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta };

            var chord = Template(root, "ChordBlock", typeof(TabChordBlock), typeof(TabBlockBouncer));
            chord.GetComponent<TabChordBlock>().chordBlock = MeshChild(chord, "Block");
            blocks.chordPool = Pool(root, "ChordPool", chord);

            var note = Template(root, "NoteBlock", typeof(SingleNote3DBlock));
            var single = note.GetComponent<SingleNote3DBlock>();
            single.start = MeshChild(note, "Start");
            single.middle = MeshChild(note, "Middle");
            single.end = MeshChild(note, "End");
            var group = Template(root, "NoteGroup", typeof(SingleNoteGroup), typeof(TabBlockBouncer));
            group.GetComponent<SingleNoteGroup>().singleNoteBlockPool = Pool(group, "NotePool", note);
            blocks.noteGroupPool = Pool(root, "NoteGroupPool", group);

            var grid = Child(root, "BeatGrid").AddComponent<BeatGridObjects>();
            var gridBlock = Template(root, "GridBlock", typeof(MeshFilter), typeof(MeshRenderer), typeof(FretboardBlock));
            gridBlock.GetComponent<FretboardBlock>().rodRenderer = MeshChild(gridBlock, "Rod").GetComponent<Renderer>();
            gridBlock.GetComponent<FretboardBlock>().lightBlockMesh = Quad();
            gridBlock.GetComponent<FretboardBlock>().darkBlockMesh = Quad();
            grid.gridObjectPrefab = gridBlock;
            blocks.beatGridRef = grid;

            // The timing texts over the notes played ("Perfect!", early or late), from a pool.
            var timing = Child(root, "TimingTexts").AddComponent<NoteTimingTextsRunner>();
            timing.tabBlocks = blocks;
            timing.timingTexts = timing.gameObject.AddComponent<NoteTimingTexts>();
            timing.timingTexts.textPrototype = Child(root, "TimingTexts/Text");
            timing.timingTexts.textPrototype.AddComponent<TextMesh>();

            var lyrics = Child(root, "Lyrics").AddComponent<Lyrics3D>();
            lyrics.lyricsLoader = lyrics.gameObject.AddComponent<LyricsLoader>();
            lyrics.labelGrid = Child(root, "Lyrics/Grid").AddComponent<TextTimeGrid>();
            lyrics.labelGrid.textPrototype = Child(root, "Lyrics/Grid/Syllable");
            lyrics.upcomingTextColor = Color.white;
            lyrics.passedTextColor = Color.gray;
            lyrics.labelGrid.textPrototype.AddComponent<TextMesh>();
            lyrics.labelGrid.textPrototype.SetActive(false);

            Child(root, "Camera").AddComponent<MGP3DCameraRotator>();
            var lighter = Child(root, "StringLighter").AddComponent<GuitarStringLighter>();
            lighter.guitarStringLightSetters = new[] { Child(root, "StringLighter/Bars").AddComponent<GuitarStringLightSetterToRenderer>() };
        }

        /// <summary>A 3D part: a child with a mesh (a blank quad) and its renderer.</summary>
        static GameObject MeshChild(GameObject parent, string name)
        {
            var child = Child(parent, name);
            child.AddComponent<MeshFilter>().mesh = Quad();
            child.AddComponent<MeshRenderer>();
            return child;
        }

        /// <summary>The placeholder of a model's mesh: a unit quad, vertices 0 and 3 on its right edge.</summary>
        static Mesh Quad()
        {
            // An imported model would bring its own mesh. Every 3D part here gets this same unit
            // quad instead: four vertices and the two triangles 0-1-2 and 0-2-3, with all vertex
            // colours left at zero.
            return new Mesh
            {
                vertices = new[] { new Vector3(1, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) },
                colors32 = new Color32[4], triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
        }

        /// <summary>An object pool of clones of the template.</summary>
        static GameObjectPool Pool(GameObject parent, string name, GameObject prototype)
        {
            var pool = Child(parent, name).AddComponent<GameObjectPool>();
            pool.prototype = prototype;
            return pool;
        }

        /// <summary>The tempo dial: a round "Collider" image 600 units across, turned around its
        /// centre, below the row of beat lights.</summary>
        static void MetronomeDial(GameObject root)
        {
            var dial = Child(root, "Dial").AddComponent<CircleButton>();
            dial.transform.localPosition = new Vector3(0f, -700f, 0f);
            dial.mainMetro = root.GetComponent<MainMetronome>();
            dial.centerPoint = Child(root, "Dial/Center");
            ((RectTransform)Child(root, "Dial/Collider:Image").transform).sizeDelta = new Vector2(600f, 600f);
        }

        /// <summary>The shop: two tabs, each a scrolled grid of product cards cloned from a template
        /// whose price, buy button and full price sit in holders of their own.</summary>
        static void ShopScreen(GameObject root)
        {
            var ui = root.GetComponent<ShopWindowUI>();
            ui.grid1 = Child(root, "Tab1/Scroll/Viewport/Grid");
            ui.grid2 = Child(root, "Tab2/Scroll/Viewport/Grid");
            var card = Template(root, "Item", typeof(ShopItem));
            var item = card.GetComponent<ShopItem>();
            item.priceText = Child(card, "Price/priceText:Text").GetComponent<Text>();
            item.buyButtonBG = Child(card, "Buy/buyButtonBG:Image").GetComponent<Image>();
            item.fullPrice = Child(card, "FullPrice/fullPrice:Text").GetComponent<Text>();
            item.purchased = Child(card, "purchased");
            item.purchased.SetActive(false);
            ui.item = card;
        }

        /// <summary>The chord library: the root and type rows, the scrolled boards and their
        /// templates (a button with its letter, a guitar and a ukulele board).</summary>
        static void LibraryScreen(GameObject root)
        {
            var library = root.GetComponent<MainLibrary>();
            library.gridFirst = Child(root, "FirstLine/Grid").transform;
            library.gridSecond = Child(root, "SecondLine/Grid").transform;
            library.gridChord = Child(root, "Boards/Grid").transform;
            library.centerOnChildFirst = Child(root, "FirstLine").AddComponent<UGUICenterOnChild>();
            library.centerOnChildFirst.content = library.gridFirst;
            library.centerOnChildSecond = Child(root, "SecondLine").AddComponent<UGUICenterOnChild>();
            library.centerOnChildSecond.content = library.gridSecond;
            library.centerOnChild = Child(root, "Boards").AddComponent<UGUICenterOnChild>();
            library.centerOnChild.content = library.gridChord;
            var button = Template(root, "ChordButton", typeof(ChordButton));
            button.GetComponent<ChordButton>().text = Child(button, "LetterDNCF:Text").GetComponent<Text>();
            library.chordListButton = button;
            library.chordGuitarBoard = Template(root, "GuitarBoard", typeof(ChordBoard));
            library.chordUkuleleBoard = Template(root, "UkuleleBoard", typeof(ChordBoard));
            var ukulele = library.chordUkuleleBoard.GetComponent<ChordBoard>();
            ukulele.topLabels = Children<Text>(ukulele.gameObject, "topLabels", 4);   // four strings
            ukulele.verticals = Children<Image>(ukulele.gameObject, "verticals", 4);
            ukulele.dotsSprite = Children<Image>(ukulele.gameObject, "dotsSprite", 4);
            // The voicings: a swipe across them centres the next one.
            library.centerOnChild.transform.localPosition = new Vector3(0f, -500f, 0f);
            ((RectTransform)library.centerOnChild.gameObject.AddComponent<Image>().transform).sizeDelta = new Vector2(1000f, 700f);
            // This change to the shared table takes effect when AutoFill.Fill runs on the new root
            // after setUp. It also stays in the table for every later Fill.
            AutoFill.ArrayLengths["MainLibrary.page"] = 10;
        }

        /// <summary>The tuner settings: the tuning lists' rows are TuningListItem templates.</summary>
        static void TunerSettingsScreen(GameObject root)
        {
            var window = root.GetComponent<TuningWindowScript>();
            window.rootSettings = Child(root, "Lists/Root").transform;
            window.tuningGrid = Child(root, "Lists/Root/TuningGrid").transform;
            window.top3Grid = Child(root, "Lists/Root/Top3Grid").transform;
            window.customSavedGrid = Child(root, "Lists/Root/CustomSavedGrid").transform;
            window.tuningPref = Template(root, "TuningRow", typeof(LayoutElement), typeof(TuningListItem));
            window.tuningCustomNewPref = Template(root, "CustomNewRow", typeof(LayoutElement), typeof(TuningListItem));
            window.tuningCustomPref = Template(root, "CustomRow", typeof(LayoutElement), typeof(TuningListItem));

            // The custom tuning screen: a headstock button per string and the list of notes.
            var custom = Child(root, "customCanvas").AddComponent<CustomTuning>();
            root.GetComponent<TunerSettings>().customCanvas = custom.gameObject;
            custom.instrumentRoot = Child(root, "customCanvas/Instrument").transform;
            for (int i = 0; i < 6; i++) Child(root, "customCanvas/Instrument/AcousticGuitar/Buttons/" + i).AddComponent<CustomTuningButton>();
            custom.grid = Child(root, "customCanvas/Grid");
            custom.prefab = Template(root, "NoteItem", typeof(CustomTuningListItem));
            custom.prefab.GetComponent<CustomTuningListItem>().letter = Child(root, "Templates/NoteItem/Text").AddComponent<Text>();
        }

        /// <summary>The custom pack screen: per pack of the levels a row of its chords, each a
        /// button labelled with the chord's name, its mark hidden until it is picked.</summary>
        static void CustomPackScreen(GameObject root)
        {
            var menu = root.GetComponent<CustomPackMenu>();
            int level = Games.levelNumber;
            for (int pack = 0; pack < 12; pack++)
            {
                // Unity would store these rows in the prefab. Here Games.levelNumber is set to
                // each of the twelve packs in turn so that ChordLibrary.GetLevelChords returns
                // that pack's chords, and the player's level is put back afterwards.
                Games.levelNumber = pack;
                foreach (var (chord, index) in ChordLibrary.GetLevelChords().Select((chord, index) => (chord, index)))
                {
                    var label = Child(root, "Packs/Pack" + pack + "/" + chord.name + ":Text");
                    label.GetComponent<Text>().text = chord.name;
                    var button = label.AddComponent<CustomPackChordButton>();
                    button.packIndex = pack;
                    button.chordIndex = index;
                    button.menu = menu;
                    button.selectedMark = Child(label, "Picked");
                    button.selectedMark.SetActive(false);
                }
            }
            Games.levelNumber = level;
        }

        /// <summary>The tuner's headstock: a string button with its reference sound per string.</summary>
        static void Headstock(GameObject root)
        {
            var head = Child(root, "Headstock");
            head.AddComponent<ShortTuningList>();
            for (int i = 0; i < 12; i++)
            {
                var button = Child(root, "Headstock/String" + i);
                button.AddComponent<AudioSource>();
                button.AddComponent<StringButton>().id = i;
            }
            Child(root, "AutoButton").AddComponent<UGUI_ButtonScript>().buttonType = UGUI_ButtonScript.Button.AutoButton;
            Child(root, "TuningName").AddComponent<UGUI_ButtonScript>().buttonType = UGUI_ButtonScript.Button.TuningName;
        }

        /// <summary>The bottom tabs, one per main screen that has one.</summary>
        static void BottomMenu(GameObject root)
        {
            foreach (var screen in new[] { AppConstants.MainScreens.Tuner, AppConstants.MainScreens.Games, AppConstants.MainScreens.Tools, AppConstants.MainScreens.Songs, AppConstants.MainScreens.Shop, AppConstants.MainScreens.Privaren })
            {
                var tab = Child(root, screen.ToString());
                tab.AddComponent<Animation>();
                tab.AddComponent<MainMenuButton_Android>().buttonName = screen;
                // The red-dot badge of the tabs that have one, its count inside.
                if (Enum.TryParse(screen.ToString(), out RedDots dot))
                {
                    var badge = tab.AddComponent<HotSpotChecker>();
                    badge.id = dot;
                    badge.hotSpotText = Child(root, screen + "/RedDot/Count").AddComponent<Text>();
                }
            }
        }

        /// <summary>The tap-and-strum diagram, below the answer buttons: per string a column of four
        /// 90-unit fret squares (strings 100 apart across, frets 100 apart down), a finger dot that
        /// grows and fades in over the frets without catching touches, and a string that shakes.</summary>
        static void TapAndStrumDiagram(GameObject diagram)
        {
            Child(diagram, "Root").transform.localPosition = new Vector3(0f, -600f, 0f);
            for (int s = 1; s <= 6; s++)
            {
                Child(diagram, "Root/Notes/" + s).transform.localPosition = new Vector3(s * 100f - 350f, 0f, 0f);
                for (int fret = 1; fret <= 4; fret++)
                {
                    var note = (RectTransform)Child(diagram, "Root/Notes/" + s + "/" + fret + ":Image").transform;
                    note.localPosition = new Vector3(0f, -100f * fret, 0f);
                    note.sizeDelta = new Vector2(90f, 90f);
                }
                var dot = Child(diagram, "dotsGO" + (s - 1) + ":Image");
                dot.GetComponent<Image>().raycastTarget = false;
                dot.AddComponent<ThingsResizer>();
                dot.AddComponent<ThingsTransChanger>();
                Child(diagram, "strings" + (s - 1) + ":Image").AddComponent<ThingsShake>();
            }
        }

        /// <summary>The mini-game screen: the present, countdown, ready, pause, time-up and end
        /// screens, and the game screen with its clock, answer buttons and the six diagrams.</summary>
        static void MiniGameScreen(GameObject root)
        {
            var games = root.GetComponent<Games>() ?? root.AddComponent<Games>();
            var present = Child(root, "PresentScreen");
            var board = Child(root, "PresentScreen/Board").AddComponent<ChordBoard>();
            board.isPresentScreenChord = true;
            games.presentScreen = present.AddComponent<PresentWindow>();
            games.counterScreen = Child(root, "CounterScreen");
            games.counterScreen.AddComponent<CounterScreen>();
            games.readyScreen = Child(root, "ReadyScreen");
            games.pauseScreen = Child(root, "PauseScreen");
            games.timeUpScreen = Child(root, "TimeUpScreen");
            games.endScreen = Child(root, "EndScreen");
            games.stars = new[] { Child(root, "EndScreen/Star1"), Child(root, "EndScreen/Star2"), Child(root, "EndScreen/Star3") };
            games.correctText = Child(root, "EndScreen/Correct:Text").GetComponent<Text>();
            var screen = Child(root, "GameScreen");
            games.gameScreen = screen;
            var diagrams = screen.AddComponent<Diagrams>();
            screen.AddComponent<Animation>();
            var clock = Child(root, "GameScreen/Time");
            clock.AddComponent<Animation>();
            clock.AddComponent<AudioSource>();
            clock.AddComponent<TimeScript>();
            var buttons = Child(root, "GameScreen/Buttons");
            buttons.AddComponent<Animation>();
            var answers = buttons.AddComponent<Buttons>();
            answers.buttons = new Image[4];
            answers.gradients = new Image[4];
            answers.correctParticles = new GameObject[4];
            answers.wrongParticles = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                answers.buttons[i] = Child(buttons, "Button" + i + "/Image:Image").GetComponent<Image>();
                answers.buttons[i].gameObject.AddComponent<Animation>();
                Child(buttons, "Button" + i + "/Image/Text:Text");
                answers.gradients[i] = Child(buttons, "Button" + i + "/Gradient:Image").GetComponent<Image>();
                answers.correctParticles[i] = Child(buttons, "Button" + i + "/CorrectParticles");
                answers.wrongParticles[i] = Child(buttons, "Button" + i + "/WrongParticles");
            }
            var types = new[] { typeof(Diagram1st), typeof(Diagram2nd), typeof(Diagram3rd), typeof(Diagram4th), typeof(Diagram5th), typeof(Diagram6th) };
            diagrams.diagramObjects = new GameObject[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                var diagram = Child(root, "GameScreen/" + types[i].Name);
                diagram.SetActive(false);
                diagram.AddComponent<Animation>();
                if (types[i] == typeof(Diagram3rd)) TapAndStrumDiagram(diagram);
                if (types[i] == typeof(Diagram1st) || types[i] == typeof(Diagram4th) || types[i] == typeof(Diagram5th)) Child(diagram, "Board").AddComponent<ChordBoard>();
                diagram.AddComponent(types[i]);
                diagrams.diagramObjects[i] = diagram;
            }
        }
    }
}
