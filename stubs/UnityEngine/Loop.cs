// Stand-in for the Unity player loop: lifecycle messages, coroutines and their yield instructions,
// delayed destroys and Instantiate's clone. EngineLoop.Step() is one frame; the Player and the tests
// drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static int buildingAssets;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static float fixedAccumulator;
        static readonly System.Diagnostics.Stopwatch wallClock = new System.Diagnostics.Stopwatch();
        static float wallClockStart;
        public static int frameCount { get; private set; }

        /// <summary>Builds an asset (a prefab): its objects stay outside the scene and run no messages.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            buildingAssets++;
            try { return build(); }
            finally { buildingAssets--; }
        }

        /// <summary>Forgets the scene, the time and the audio state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            foreach (var go in GameObject.all.ToArray()) go.destroyed = true;
            GameObject.all.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            fixedAccumulator = 0f;
            frameCount = 0;
            Time.Reset();
            AudioRenderer.Reset();
            Input.Reset();
            Resources.ResetCache();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void RunSeconds(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-6f) Step();
        }

        public static void Step()
        {
            frameCount++;
            if (!EngineSettings.RealTime || !wallClock.IsRunning) { wallClock.Restart(); wallClockStart = Time.time; }
            Time.Advance();
            while (EngineSettings.RealTime && wallClock.Elapsed.TotalSeconds < Time.time - wallClockStart) System.Threading.Thread.Sleep(1);
            foreach (var mb in Live())
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    var result = Messages.Send(mb, "Start");
                    if (result is IEnumerator routine) mb.StartCoroutine(routine);
                }
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, "FixedUpdate");
            }
            UnityEngine.EventSystems.EventSystem.ProcessTouches();
            foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, "Update");
            Animation.TickAll();
            foreach (var mb in Live())
                foreach (var co in mb.coroutines.ToArray())
                    if (co.ReadyInFrame()) co.Advance();
            AudioRenderer.RenderFrame();
            foreach (var mb in Live())
                foreach (var co in mb.coroutines.ToArray())
                    if (co.ReadyAtEndOfFrame()) co.Advance();
            foreach (var pending in pendingDestroys.ToArray())
                if (pending.Value <= Time.time + 1e-6f)
                {
                    pendingDestroys.Remove(pending);
                    DestroyNow(pending.Key);
                }
            Input.EndFrame();
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in Live()) if (mb.isActiveAndEnabled) Messages.Send(mb, "OnApplicationPause", paused);
        }

        static List<MonoBehaviour> Live()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToList();
        }

        internal static void Attached(Component c)
        {
            if (c is Animation animation && c.gameObject.activeInHierarchy && animation.playAutomatically && animation.clip != null)
                animation.Play(animation.clip.name);
            if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
            // Kept in execution order; scripts of the same order keep the order they came in.
            int at = behaviours.Count;
            while (at > 0 && ExecutionOrder(behaviours[at - 1]) > ExecutionOrder(mb)) at--;
            behaviours.Insert(at, mb);
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        static int ExecutionOrder(MonoBehaviour mb)
        {
            return EngineSettings.ExecutionOrder.TryGetValue(mb.GetType(), out var order) ? order : 0;
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabledValue && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, "OnEnable");
        }

        internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before)
        {
            foreach (var pair in before)
            {
                var go = pair.Key;
                if (go.isAsset) continue;
                bool now = go.activeInHierarchy;
                if (now == pair.Value) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (now && c is Animation animation && animation.enabled && animation.playAutomatically && animation.clip != null)
                        animation.Play(animation.clip.name);
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (now) Wake(mb);
                    else
                    {
                        if (mb.enabledValue && mb.awoken) Messages.Send(mb, "OnDisable");
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            Messages.Send(mb, mb.enabledValue ? "OnEnable" : "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().ToList();
                foreach (var t in all)
                    foreach (var c in t.gameObject.components.ToArray()) DestroyComponent(c);
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                go.transform.parentValue = null;
                foreach (var t in all)
                {
                    t.gameObject.destroyed = true;
                    GameObject.all.Remove(t.gameObject);
                }
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken && mb.enabledValue && mb.gameObject.activeInHierarchy) Messages.Send(mb, "OnDisable");
                mb.StopAllCoroutines();
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
            }
            if (c is AudioSource source) source.Stop();
            c.destroyed = true;
        }
    }

    /// <summary>Finds and calls Unity's messages (private or public, declared anywhere up the hierarchy).</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsAbstract);
                if (found != null) break;
            }
            cache[(type, name)] = found;
            return found;
        }

        internal static object Send(MonoBehaviour target, string name, params object[] args)
        {
            var method = Find(target.GetType(), name);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                if (EngineSettings.ThrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }
    }

    /// <summary>Switches of the stand-in itself.</summary>
    public static class EngineSettings
    {
        /// <summary>Unity logs an exception in a message and goes on; tests set this to see it thrown.</summary>
        public static bool ThrowExceptions;
        /// <summary>Frames keep pace with the wall clock, which some scripts read (DateTime.Now)
        /// beside Time.time; otherwise they run as fast as they can.</summary>
        public static bool RealTime;
        /// <summary>The project's Script Execution Order: scripts listed here get their messages
        /// before (negative) or after (positive) the others, which keep their order. Set it before
        /// the scripts are attached.</summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        int yieldFrame;
        float wakeTime;
        internal bool done;
        readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Holds(IEnumerator routine) { return stack.Contains(routine); }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal bool ReadyInFrame()
        {
            if (done || yieldFrame >= EngineLoop.frameCount) return false;
            switch (waitingFor)
            {
                case WaitForEndOfFrame _: return false;
                case Coroutine _: return false;
                case WaitForSeconds _: return Time.time >= wakeTime - 1e-6f;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate ends up in this case, so here it resumes in the frame's
                // coroutine pass after Update; Unity resumes it right after FixedUpdate.
                default: return true;
            }
        }

        internal bool ReadyAtEndOfFrame() { return !done && waitingFor is WaitForEndOfFrame; }

        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    if (EngineSettings.ThrowExceptions) throw;
                    break;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = current;
                yieldFrame = EngineLoop.frameCount;
                if (current is WaitForSeconds wait) wakeTime = Time.time + wait.seconds;
                if (current is Coroutine child)
                {
                    if (child.done) continue;
                    child.waiters.Add(this);
                }
                return;
            }
        }

        void Finish()
        {
            Stop();
            foreach (var waiter in waiters.ToArray())
                if (!waiter.done) waiter.Advance();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress here is only 0 until isDone and then 1, while Unity also reports values in
        /// between as the operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    /// <summary>Instantiate: new objects and components of the same types, serialized fields copied,
    /// references inside the original pointed at the clone's own objects.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            // A clone starts at the scene root, or under the given parent.
            copy.transform.parentValue = parent;
            if (parent != null) parent.children.Add(copy.transform);
            if (EngineLoop.buildingAssets == 0)
            {
                foreach (var t in copy.transform.SelfAndDescendants())
                    foreach (var c in t.gameObject.components.ToArray()) EngineLoop.Attached(c);
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.isAsset = true;
            map[source] = copy;
            var st = (RectTransform)source.transform;
            var ct = (RectTransform)copy.transform;
            map[st] = ct;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            ct.anchorMin = st.anchorMin; ct.anchorMax = st.anchorMax; ct.pivot = st.pivot; ct.sizeDelta = st.sizeDelta;
            ct.offsetMin = st.offsetMin; ct.offsetMax = st.offsetMax;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = copy.AddComponentSilently(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).enabledValue = b.enabledValue;
                map[c] = cc;
            }
            foreach (var child in st.children)
            {
                if (child.gameObject.destroyed) continue;
                var cchild = CopyTree(child.gameObject, map);
                cchild.transform.parentValue = ct;
                ct.children.Add(cchild.transform);
            }
            SetActiveRaw(copy, source.activeSelf);
            copy.isAsset = EngineLoop.buildingAssets > 0;
            return copy;
        }

        static readonly FieldInfo activeField = typeof(GameObject).GetField("activeSelfValue", BindingFlags.Instance | BindingFlags.NonPublic);
        static void SetActiveRaw(GameObject go, bool value) { activeField.SetValue(go, value); }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly;
                    if (!serialized || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the clone here, while Unity's serializer gives a field of
            // a serializable class a new empty instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                // A multidimensional array is only copied shallowly here, while Unity does not
                // serialize such arrays at all, so its clone does not get the original's values.
                if (array.Rank > 1) return copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            var type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // Serializable class values are copied only four levels deep here; deeper ones, and
            // other reference values such as dictionaries, end up shared by the original and the
            // clone. Unity's serializer copies serializable classes up to ten levels deep, and it
            // does not carry types it cannot serialize into the clone.
            if (depth < 4 && type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false))
            {
                var copy = Activator.CreateInstance(type, true);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }
}
