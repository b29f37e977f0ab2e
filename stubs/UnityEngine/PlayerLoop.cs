// Stand-in for Unity's player loop: frames, Start/Update, coroutines, InvokeRepeating, the main-thread
// SynchronizationContext, end-of-frame destruction and scene loading.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public static readonly List<GameObject> roots = new List<GameObject>();
        /// <summary>The scenes by name, each a method that builds it: what the player's build settings hold.</summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static bool paused;
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static int suspend, frameCount;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly MainThreadContext context = new MainThreadContext();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        static string sceneToLoad;
        static AsyncOperation sceneLoad;

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float next, rate;
        }

        /// <summary>Runs one frame and waits out the rest of it at Application.targetFrameRate.</summary>
        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            var start = clock.Elapsed.TotalSeconds;
            if (!paused)
            {
                frameCount++;
                // As Unity's maximumDeltaTime: game time moves at most 1/3 s a frame, so it stands still while paused.
                Time.deltaTime = (float)Math.Min(start - lastFrame, 1 / 3.0);
                Time.time += Time.deltaTime;
                // A scene asked for in one frame is loaded early in the next, before its Start and Update.
                if (sceneToLoad != null) LoadNow();
                context.Run();
                behaviours.RemoveAll(b => b.destroyed);
                foreach (var b in behaviours.ToArray())
                    if (!b.started && b.isActiveAndEnabled)
                    {
                        b.started = true;
                        b.Message("Start");
                    }
                foreach (var b in behaviours.ToArray())
                    if (b.started && b.isActiveAndEnabled) b.Message("Update");
                foreach (var i in invokes.ToArray())
                    if (i.owner.destroyed) invokes.Remove(i);
                    else if (Time.time >= i.next && invokes.Contains(i))
                    {
                        i.next += i.rate;
                        i.owner.Message(i.method);
                    }
                foreach (var c in coroutines.ToArray())
                    if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy || c.since < frameCount && !c.waiting && !c.Step())
                    {
                        c.done = true;
                        coroutines.Remove(c);
                    }
                foreach (var o in destroyQueue.ToArray()) DestroyNow(o);
                destroyQueue.Clear();
            }
            lastFrame = start;
            // With targetFrameRate at -1, frames are paced at 60 per second; in Unity, -1 means
            // the platform's default rate.
            var rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            var rest = 1.0 / rate - (clock.Elapsed.TotalSeconds - start);
            if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
        }

        /// <summary>Sends OnApplicationPause to every behaviour; frames stand still while paused.</summary>
        public static void ApplicationPause(bool pause)
        {
            paused = pause;
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed) b.Message("OnApplicationPause", pause);
        }

        /// <summary>Starts the player afresh: no objects, coroutines, invokes or saved prefs.</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToArray()) DestroyNow(root);
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            PlayerPrefs.prefs.Clear();
            sceneToLoad = null;
            paused = false;
            Application.targetFrameRate = -1;
        }

        internal static AsyncOperation LoadScene(string name)
        {
            sceneToLoad = name;
            return sceneLoad = new AsyncOperation();
        }

        static void LoadNow()
        {
            var name = sceneToLoad;
            sceneToLoad = null;
            foreach (var root in roots.ToArray())
                if (!root.kept) DestroyNow(root);
            suspend++;
            // A name missing from scenes throws KeyNotFoundException out of Frame, whereas Unity
            // logs an error and loads nothing.
            scenes[name]();
            suspend--;
            foreach (var root in roots.ToArray()) Awaken(root);
            sceneLoad.isDone = true;
        }

        /// <summary>Awake for every behaviour not yet awoken in the active part of this tree.</summary>
        internal static void Awaken(GameObject go)
        {
            if (suspend > 0 || !go.activeInHierarchy) return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (!b.awoken && !b.destroyed)
                {
                    b.awoken = true;
                    behaviours.Add(b);
                    b.Message("Awake");
                }
            foreach (var child in go.transform.children.ToArray()) Awaken(child.gameObject);
        }

        static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components) c.destroyed = true;
                if (go.transform.parent is null) roots.Remove(go);
                else go.transform.parent.children.Remove(go.transform);
            }
            else if (o is Component c) c.gameObject.components.Remove(c);
            // No OnDestroy is sent to the destroyed behaviours, unlike Unity.
            o.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            // The first step runs even when the owner's object is inactive; Unity refuses to start
            // a coroutine there and logs an error.
            if (c.Step()) coroutines.Add(c);
            else c.done = true;
            return c;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public void Run()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
                {
                    try
                    {
                        work.Item1(work.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public abstract class YieldInstruction
    {
        internal virtual bool keepWaiting => false;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object current;
        internal int since;
        internal bool done;

        internal override bool keepWaiting => !done;
        internal bool waiting => current is YieldInstruction y && y.keepWaiting;

        /// <summary>Runs to the next yield; a yielded IEnumerator runs nested. False when finished.</summary>
        internal bool Step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                current = top.Current;
                since = PlayerLoop.frameCount;
                return true;
            }
            return false;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;
        public bool isDone { get => done; internal set => done = value; }
        internal override bool keepWaiting => !isDone;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float until;
        /// <summary>
        /// The deadline is fixed at construction, so a cached instance that is yielded again after
        /// that time has passed does not wait; Unity starts the wait each time the instance is
        /// yielded.
        /// </summary>
        public WaitForSeconds(float seconds) => until = Time.time + seconds;
        internal override bool keepWaiting => Time.time < until;
    }

    public sealed class WaitUntil : YieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        internal override bool keepWaiting => !predicate();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads early in the next frame: every object not kept by DontDestroyOnLoad is destroyed first.</summary>
        public static void LoadScene(string sceneName) => PlayerLoop.LoadScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => PlayerLoop.LoadScene(sceneName);
    }
}
