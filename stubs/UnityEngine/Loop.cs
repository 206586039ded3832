// Part of the stand-in for the Unity engine (not Unity's code): the player loop (messages,
// coroutines, deferred destruction), the yield instructions, Time and the StandIn controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal float mSeconds;
        public WaitForSeconds(float seconds) { mSeconds = seconds; }
    }

    // Runs as a nested routine: it waits frame after frame while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation
    {
        internal virtual bool CheckDone() { return true; }
        public bool isDone { get { return CheckDone(); } }
        /// <summary>
        /// Progress is only 0 or 1 in this stub, while Unity reports fractional progress as an
        /// operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal bool mDone;
        internal object mWait;
        internal int mWaitFrame;
        internal double mWaitTime;
        internal readonly List<Coroutine> mWaiters = new List<Coroutine>();
    }

    public static class Time
    {
        internal const float Step = 0.02f;
        internal static double sTime;
        internal static int sFrameCount;

        public static float time { get { return (float)sTime; } }
        /// <summary>
        /// This is always the fixed step, so simulated time grows by the 0.02 step each frame;
        /// Unity's deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return Step; } }
        public static float smoothDeltaTime { get { return Step; } }
    }

    // What exists only in the stand-in: the host and the tests drive the engine through these calls.
    public static class StandIn
    {
        // Stand-in only: runs one frame (Start, Update, coroutines, LateUpdate, end-of-frame destroys, time advance).
        public static void Step() { PlayerLoop.Step(); }

        // Stand-in only: runs frames for that much simulated time.
        public static void Run(float seconds) { RunUntil(() => false, seconds); }

        // Stand-in only: steps until cond() or the simulated time is spent; sleeps 1 ms per frame so threads and sockets progress.
        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            for (int i = (int)Math.Round(maxSeconds / Time.Step); i > 0 && !cond(); i--)
            {
                PlayerLoop.Step();
                Thread.Sleep(1);
            }
            return cond();
        }

        // Stand-in only: what SceneManager.LoadScene(name) builds.
        public static void RegisterScene(string name, Action build) { SceneManagement.SceneManager.sBuilders[name] = build; }

        // Stand-in only: sets Application.dataPath.
        public static void SetDataPath(string path) { Application.sDataPath = path; }

        // Stand-in only: sets Input.mousePosition and GetMouseButton(0); the Down / Up edges show on the next frame.
        public static void SetMouse(Vector2 position, bool pressed) { Input.sMousePosition = position; Input.sPressed = pressed; }

        // Stand-in only: sets Input.touches (kept until the next call).
        public static void SetTouches(params Touch[] touches) { Input.sTouches = touches; }

        // Stand-in only: destroys every object, clears the scenes' objects, time to 0 (tests).
        public static void Reset() { PlayerLoop.Reset(); }
    }

    internal static class PlayerLoop
    {
        static readonly Dictionary<(Type, string), MethodInfo> sMessages = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        internal static readonly List<Object> sDestroys = new List<Object>();
        internal static readonly List<Action> EndOfFrameActions = new List<Action>();
        internal static bool sInFrame;

        // Calls a Unity message (Awake, Start, Update...) if the behaviour has it, public or not; an IEnumerator one runs as a coroutine.
        static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m;
            if (!sMessages.TryGetValue((b.GetType(), name), out m))
                for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = sMessages[(b.GetType(), name)] = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) return;
            try
            {
                // Any message returning IEnumerator starts as a coroutine here; Unity allows this
                // for Start but not for Awake or Update.
                if (m.ReturnType != typeof(IEnumerator)) ((Action)Delegate.CreateDelegate(typeof(Action), b, m))();
                else StartCoroutine(b, ((Func<IEnumerator>)Delegate.CreateDelegate(typeof(Func<IEnumerator>), b, m))());
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- Messages on activation ----
        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null) return;
            Registry.Behaviours.Add(b);
            Activate(b);
        }

        static void Activate(MonoBehaviour b)
        {
            if (!b.mGameObject.activeInHierarchy) return;
            if (!b.mAwoken)
            {
                b.mAwoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.mEnabledCalled && !b.mDestroyed && b.mGameObject.activeInHierarchy)
            {
                b.mEnabledCalled = true;
                Call(b, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour b, bool stopCoroutines)
        {
            if (stopCoroutines) StopCoroutines(b, c => true);
            if (!b.mEnabledCalled) return;
            b.mEnabledCalled = false;
            Call(b, "OnDisable");
        }

        internal static void RefreshEnabled(Behaviour be)
        {
            MonoBehaviour b = be as MonoBehaviour;
            if (b == null || b.mGameObject?.mInScene != true || b.mDestroyed || !b.mGameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else Disable(b, false);
        }

        // The object's activeInHierarchy changed: Awake / OnEnable, or OnDisable and coroutines stopped, down its hierarchy.
        internal static void HierarchyActivationChanged(GameObject go)
        {
            if (!go.mInScene) return;
            bool active = go.activeInHierarchy;
            foreach (MonoBehaviour b in Behaviours(Subtree(go, true)))
                if (b.mDestroyed) continue;
                else if (active) Activate(b);
                else Disable(b, true);
        }

        static MonoBehaviour[] Behaviours(List<GameObject> objects) { return objects.SelectMany(g => g.mComponents.OfType<MonoBehaviour>()).ToArray(); }

        // The object and its descendants, parents first (only through active children when onlyActiveSelf).
        internal static List<GameObject> Subtree(GameObject go, bool onlyActiveSelf)
        {
            List<GameObject> result = new List<GameObject>();
            Stack<Transform> todo = new Stack<Transform>();
            todo.Push(go.mTransform);
            while (todo.Count > 0)
            {
                Transform t = todo.Pop();
                result.Add(t.mGameObject);
                for (int i = t.mChildren.Count - 1; i >= 0; i--)
                    if (!onlyActiveSelf || t.mChildren[i].mGameObject.mActiveSelf) todo.Push(t.mChildren[i]);
            }
            return result;
        }

        // Objects entering the scene (Instantiate): in the scene's lists, then Awake / OnEnable on the active ones, parents first.
        internal static void EnterScene(GameObject root)
        {
            List<GameObject> all = Subtree(root, false);
            foreach (GameObject g in all)
            {
                g.mInScene = true;
                Registry.Objects.Add(g);
            }
            Registry.Behaviours.AddRange(Behaviours(all));
            if (root.mTransform.mParent == null) Registry.Roots.Add(root.mTransform);
            foreach (MonoBehaviour b in Behaviours(all))
                if (!b.mDestroyed) Activate(b);
        }

        // ---- Coroutines: run to the first yield at once ----
        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (b.mDestroyed || !b.mGameObject.mInScene || !b.mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { mOwner = b, mRoutine = routine };
            sCoroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour b, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in sCoroutines.ToArray())
                if (c.mOwner == b && which(c))
                {
                    c.mDone = true;
                    sCoroutines.Remove(c);
                }
        }

        static void Advance(Coroutine c)
        {
            while (!c.mDone)
            {
                bool more;
                try { more = c.mRoutine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.mDone) return;
                if (!more)
                {
                    c.mDone = true;
                    sCoroutines.Remove(c);
                    foreach (Coroutine w in c.mWaiters) Advance(w);
                    return;
                }
                if (MustWait(c, c.mRoutine.Current)) return;
            }
        }

        // null (or any other value) waits a frame; WaitForSeconds; a Coroutine or an IEnumerator (run nested) till it ends; an AsyncOperation till done.
        static bool MustWait(Coroutine c, object y)
        {
            if (y is IEnumerator) y = StartCoroutine(c.mOwner, (IEnumerator)y);
            c.mWait = y;
            c.mWaitFrame = Time.sFrameCount + 1;
            if (y is WaitForSeconds) c.mWaitTime = Time.sTime + ((WaitForSeconds)y).mSeconds;
            Coroutine nested = y as Coroutine;
            if (nested != null && !nested.mDone) nested.mWaiters.Add(c);
            return nested != null ? !nested.mDone : !(y is AsyncOperation && ((AsyncOperation)y).isDone);
        }

        static bool Ready(Coroutine c)
        {
            if (c.mDone || Time.sFrameCount < c.mWaitFrame || c.mWait is Coroutine) return false;
            if (c.mWait is WaitForSeconds) return Time.sTime + 1e-6 >= c.mWaitTime;
            return !(c.mWait is AsyncOperation) || ((AsyncOperation)c.mWait).isDone;
        }

        // ---- Destruction ----
        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            GameObject go = obj as GameObject;
            MonoBehaviour mb = obj as MonoBehaviour;
            if (go != null)
            {
                List<GameObject> all = Subtree(go, false);
                MonoBehaviour[] behaviours = Behaviours(all);
                foreach (MonoBehaviour b in behaviours) Disable(b, true);
                foreach (MonoBehaviour b in behaviours)
                    if (b.mAwoken && !b.mDestroyed) Call(b, "OnDestroy");
                go.mTransform.Siblings().Remove(go.mTransform);
                foreach (GameObject g in all)
                {
                    g.mDestroyed = true;
                    g.mComponents.ForEach(c => c.mDestroyed = true);
                }
                return;
            }
            if (mb != null)
            {
                Disable(mb, true);
                if (mb.mAwoken) Call(mb, "OnDestroy");
            }
            (obj as Component)?.mGameObject.mComponents.Remove((Component)obj);
            obj.mDestroyed = true;
        }

        // ---- The frame ----
        static bool Runs(MonoBehaviour b) { return !b.mDestroyed && b.enabled && b.mGameObject.activeInHierarchy; }

        internal static void Step()
        {
            sInFrame = true;
            Time.sFrameCount++;
            Input.BeginFrame();
            for (bool any = true; any; )
            {
                any = false;
                foreach (MonoBehaviour b in Registry.Behaviours.ToArray())
                    if (!b.mStarted && Runs(b))
                    {
                        b.mStarted = any = true;
                        Call(b, "Start");
                    }
            }
            // No FixedUpdate or physics step runs in this frame, unlike Unity, which calls
            // FixedUpdate at its fixed rate before Update.
            MonoBehaviour[] behaviours = Registry.Behaviours.ToArray();
            foreach (MonoBehaviour b in behaviours)
                if (b.mStarted && Runs(b)) Call(b, "Update");
            foreach (Coroutine c in sCoroutines.ToArray())
                if (Ready(c)) Advance(c);
            foreach (MonoBehaviour b in behaviours)
                if (b.mStarted && Runs(b)) Call(b, "LateUpdate");
            foreach (Action a in EndOfFrameActions.ToArray())
            {
                EndOfFrameActions.Remove(a);
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Object[] destroys = sDestroys.ToArray();
            sDestroys.Clear();
            foreach (Object o in destroys) DestroyNow(o);
            Registry.Objects.RemoveAll(g => g.mDestroyed);
            Registry.Behaviours.RemoveAll(b => b.mDestroyed);
            Time.sTime += Time.Step;
            sInFrame = false;
        }

        internal static void Reset()
        {
            foreach (GameObject g in Registry.Objects.ToArray()) DestroyNow(g);
            Registry.Objects.Clear();
            Registry.Roots.Clear();
            Registry.Behaviours.Clear();
            sCoroutines.ForEach(c => c.mDone = true);
            sCoroutines.Clear();
            sDestroys.Clear();
            EndOfFrameActions.Clear();
            sInFrame = false;
            Time.sTime = Time.sFrameCount = 0;
            Input.Reset();
            Screen.sWidth = 1920;
            Screen.sHeight = 1080;
        }
    }
}
