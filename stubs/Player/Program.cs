// The Player stand-in: a console program standing in for the Unity player running the game's
// first scene. It builds the scene (FirstScene), runs the frame loop and takes commands, one a line,
// from --script FILE or standard input:
//   frames N | wait SECONDS | call TARGET METHOD [ARGS...] | set TARGET MEMBER VALUE | key NAME |
//   tap TARGET [X Y] | swipe TARGET X1 Y1 X2 Y2 | screen | prefs | quit
// TARGET is a hierarchy path or a component type name (its first active instance); a touch is at
// the target's position plus X Y. Options:
//   --prefs FILE  --mic FILE.wav  --audio-out FILE.wav  --hosts host=127.0.0.1:PORT,...  --script FILE
//   --serve PORT (starts the stand-in of the game's servers on this machine and maps its hosts)
//   --permission granted|ask|refused (the microphone permission: held, granted when asked, refused)
//   --synth KarplusStrong|PluckedStringSynthesizer (starts the keyboard synth scene instead)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string script = null, synth = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--prefs": PlayerPrefs.File = args[i + 1]; break;
                    case "--mic": Microphone.WavFile = args[i + 1]; break;
                    case "--audio-out": AudioRenderer.WriteMixTo(args[i + 1]); break;
                    case "--hosts": Session.MapHosts(args[i + 1]); break;
                    case "--script": script = args[i + 1]; break;
                    case "--synth": synth = args[i + 1]; break;
                    case "--permission":
                        NoodlePermissionGranter.Granted = args[i + 1] == "granted";
                        NoodlePermissionGranter.AnswerGrant = args[i + 1] != "refused";
                        break;
                    case "--serve":
                        var server = new GameServer.LoopbackServer(int.Parse(args[i + 1]));
                        Session.MapHosts(server.HostMap);
                        break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            // A player's frames keep pace with the wall clock, which the song transport reads.
            EngineSettings.RealTime = true;
            Session.Start(synth);
            var input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                try
                {
                    var output = Session.Execute(line);
                    if (output == null) break;
                    if (output.Length > 0) Console.Write(output);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                    Console.Error.WriteLine(e.InnerException ?? e);
                }
                if (Application.quitRequested) break;
            }
            Session.Quit();
            return 0;
        }
    }

    /// <summary>The running game: the Player and the tests start it and send it commands.</summary>
    public static class Session
    {
        public static void MapHosts(string map)
        {
            foreach (var pair in map.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                WWW.HostMap[parts[0]] = parts[1];
            }
        }

        /// <summary>Loads the first scene, or the keyboard scene of a synth, and runs its first frame.</summary>
        public static void Start(string synth = null)
        {
            if (synth == null) FirstScene.Build();
            else FirstScene.KeyboardSynth(FindType(synth) ?? throw new ArgumentException("no synth " + synth));
            EngineLoop.Step();
        }

        /// <summary>Quits as the engine does: the mix is closed, the scene torn down (OnDisable,
        /// OnDestroy), then the prefs are saved.</summary>
        public static void Quit()
        {
            AudioRenderer.CloseMix();
            EngineLoop.Reset();
            PlayerPrefs.Save();
        }

        /// <summary>Runs one command; returns what it prints, or null for quit.</summary>
        public static string Execute(string line)
        {
            var words = Split(line);
            switch (words[0])
            {
                case "frames":
                    EngineLoop.Run(int.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                case "wait":
                    EngineLoop.RunSeconds(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                case "call":
                    {
                        var target = Target(words[1], words[2]);
                        var result = Call(target, words[2], words.Skip(3).ToArray());
                        EngineLoop.Step();
                        return result == null ? "" : result + "\n";
                    }
                case "set":
                    Set(Target(words[1], words[2]), words[2], words[3]);
                    return "";
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    EngineLoop.Step();
                    return "";
                case "tap":
                    Input.SetTouch(Position(words[1]) + Offset(words, 2));
                    EngineLoop.Run(2);   // the touch, then its release
                    return "";
                case "swipe":
                    {
                        Vector2 from = Position(words[1]) + Offset(words, 2), to = Position(words[1]) + Offset(words, 4);
                        for (int frame = 0; frame <= SwipeFrames; frame++)
                        {
                            var phase = frame == 0 ? TouchPhase.Began : frame == SwipeFrames ? TouchPhase.Ended : TouchPhase.Moved;
                            Input.SetTouch(Vector2.Lerp(from, to, frame / (float)SwipeFrames), phase);
                            EngineLoop.Step();
                        }
                        EngineLoop.Step();
                        return "";
                    }
                case "screen": return Screen();
                case "prefs": return string.Concat(PlayerPrefs.All.Select(p => p.Key + " = " + p.Value + "\n"));
                case "quit": return null;
                default: throw new ArgumentException("unknown command " + words[0]);
            }
        }

        /// <summary>Frames a swipe takes.</summary>
        const int SwipeFrames = 10;

        /// <summary>Where a target is on the screen: a hierarchy path or a component type's first
        /// active instance.</summary>
        static Vector2 Position(string target)
        {
            return ((Component)Target(target, "transform")).transform.position;
        }

        static Vector2 Offset(List<string> words, int at)
        {
            return words.Count > at + 1 ? new Vector2(float.Parse(words[at], CultureInfo.InvariantCulture), float.Parse(words[at + 1], CultureInfo.InvariantCulture)) : Vector2.zero;
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; continue; }
                if (c == ' ' && !quoted) { if (current.Length > 0) { words.Add(current.ToString()); current.Clear(); } continue; }
                current.Append(c);
            }
            if (current.Length > 0) words.Add(current.ToString());
            return words;
        }

        /// <summary>A component by type name (first active instance having the member), or by
        /// hierarchy path (its first script having the member).</summary>
        public static object Target(string name, string member)
        {
            var type = FindType(name);
            if (type != null)
            {
                foreach (var c in UnityEngine.Object.FindObjectsOfType<Component>())
                    if (type.IsInstanceOfType(c)) return c;
                if (HasStatic(type, member)) return type;
                throw new ArgumentException("no active " + name);
            }
            var go = GameObject.Find(name) ?? throw new ArgumentException("no object " + name);
            foreach (var c in go.GetComponents<Component>())
                if (c.GetType().GetMember(member, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Length > 0) return c;
            return go;
        }

        static bool HasStatic(Type type, string member)
        {
            return type.GetMember(member, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Length > 0;
        }

        static Type FindType(string name)
        {
            foreach (var assembly in new[] { typeof(GUIStarterAndLoader).Assembly, typeof(GameObject).Assembly })
            {
                var type = assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);
                if (type != null) return type;
            }
            return null;
        }

        public static object Call(object target, string method, string[] args)
        {
            var type = target as Type ?? target.GetType();
            var instance = target is Type ? null : target;
            var candidates = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == method && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                .ToList();
            foreach (var m in candidates)
            {
                try
                {
                    var ps = m.GetParameters();
                    var values = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++) values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
                    var result = m.Invoke(m.IsStatic ? null : instance, values);
                    if (result is System.Collections.IEnumerator routine && instance is MonoBehaviour mb) { mb.StartCoroutine(routine); return null; }
                    return result;
                }
                catch (FormatException) { }
                catch (InvalidCastException) { }
            }
            throw new ArgumentException("no method " + method + " with " + args.Length + " arguments on " + type.Name);
        }

        static void Set(object target, string member, string value)
        {
            var type = target as Type ?? target.GetType();
            var instance = target is Type ? null : target;
            var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var field = type.GetField(member, flags);
            if (field != null) { field.SetValue(instance, Convert(value, field.FieldType)); return; }
            var property = type.GetProperty(member, flags) ?? throw new ArgumentException("no member " + member);
            property.SetValue(instance, Convert(value, property.PropertyType));
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
            throw new InvalidCastException();
        }

        /// <summary>The active hierarchy, with each text, fill and slider value.</summary>
        public static string Screen()
        {
            var output = new StringBuilder();
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList())
                Print(root, 0, output);
            return output.ToString();
        }

        static void Print(Transform t, int depth, StringBuilder output)
        {
            if (!t.gameObject.activeInHierarchy) return;
            output.Append(' ', depth * 2).Append(t.name);
            foreach (var c in t.GetComponents<Component>())
            {
                switch (c)
                {
                    case Text text when text.text.Length > 0: output.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"'); break;
                    case TextMesh mesh when mesh.text.Length > 0: output.Append(" \"").Append(mesh.text).Append('"'); break;
                    case Image image when image.fillAmount < 1f: output.Append(" fill=").Append(image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)); break;
                    case Slider slider: output.Append(" value=").Append(slider.value.ToString("0.##", CultureInfo.InvariantCulture)); break;
                }
            }
            output.Append('\n');
            foreach (Transform child in t) Print(child, depth + 1, output);
        }
    }
}
