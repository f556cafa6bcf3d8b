// The stand-in's engine loop: not a Unity API. It plays the part of the Unity player that host/ drives:
// scenes registered in code, the lifecycle in Unity's order, coroutines, Invoke, deferred Destroy and time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Frame always passes this fixed step to Time.Advance, however much real time went by,
        /// while in the Unity player Time.deltaTime follows how long the last frame actually took.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        internal struct PendingInvoke
        {
            public readonly MonoBehaviour Owner;
            public readonly string Method;
            public readonly float Time;

            public PendingInvoke(MonoBehaviour owner, string method, float time)
            {
                Owner = owner;
                Method = method;
                Time = time;
            }
        }

        private static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<(Object target, float time)> pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        private static readonly Stopwatch clock = new Stopwatch();
        private static int creationCounter;
        private static int assetDepth;
        private static int deferDepth;
        private static int nextSceneHandle = 1;
        private static int pendingScene = -1;
        private static bool unloading;
        private static double realTimeBase;
        private static int realTimeFrames;
        private static bool realTime;

        internal static Scene ActiveScene;
        internal static bool BuildingAssets => assetDepth > 0;

        /// <summary>Runs at the start of every frame, before the scene load and Start: input devices and network.</summary>
        public static event Action FrameStarted;

        /// <summary>Keeps frames to real time (1/30 s each), so two processes keep step.</summary>
        public static bool RealTime
        {
            get => realTime;
            set
            {
                if (value && !realTime)
                {
                    clock.Restart();
                    realTimeBase = 0;
                    realTimeFrames = 0;
                }
                realTime = value;
            }
        }

        /// <summary>Registers a scene under its name; the build index is the order of registration.</summary>
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        internal static int SceneCount => scenes.Count;
        internal static string SceneName(int index) => scenes[index].name;
        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        /// <summary>Builds prefabs and other assets: objects made inside are kept out of the scene and never run.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            assetDepth++;
            try { return build(); }
            finally { assetDepth--; }
        }

        /// <summary>Starts the player: the game's RuntimeInitializeOnLoadMethod methods in Unity's order, then the first scene.</summary>
        public static void Boot(Assembly game, string firstScene)
        {
            MethodInfo[] init = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null).ToArray();
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad
            };
            foreach (RuntimeInitializeLoadType type in order) RunInit(init, type);
            LoadNow(SceneIndex(firstScene));
            RunInit(init, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInit(MethodInfo[] init, RuntimeInitializeLoadType type)
        {
            foreach (MethodInfo m in init)
                if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == type) Guard(() => m.Invoke(null, null));
        }

        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void RunFor(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>
        /// In this stub no FixedUpdate, physics step, OnGUI or rendering is run in a frame, while
        /// Unity's player loop also calls FixedUpdate before Update and renders after LateUpdate.
        /// </summary>
        public static void Frame()
        {
            FrameStarted?.Invoke();
            if (pendingScene >= 0) LoadNow(pendingScene);

            Time.Advance(FrameTime);

            foreach (Behaviour b in Snapshot())
            {
                if (!b.InLoop || b.Started) continue;
                b.Started = true;
                if (Call(b, "Start") is System.Collections.IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            foreach (Behaviour b in Snapshot())
                if (b.InLoop && b.Started) Call(b, "Update");

            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.Done || c.LastFrame == Time.frameCount || !c.Ready) continue;
                c.Step();
            }
            Coroutines.RemoveAll(c => c.Done);

            foreach (PendingInvoke invoke in Invokes.ToArray())
            {
                if (invoke.Time > Time.time) continue;
                Invokes.Remove(invoke);
                if (invoke.Owner != null) Call(invoke.Owner, invoke.Method);
            }

            foreach (Behaviour b in Snapshot())
                if (b.InLoop && b.Started) Call(b, "LateUpdate");

            foreach (var entry in pendingDestroy.ToArray())
            {
                if (entry.time > Time.time) continue;
                pendingDestroy.Remove(entry);
                if (entry.target != null) DestroyNow(entry.target);
            }

            if (realTime)
            {
                realTimeFrames++;
                double due = realTimeBase + realTimeFrames * FrameTime;
                double wait = due - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        private static Behaviour[] Snapshot() => behaviours.ToArray();

        internal static void RequestScene(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= scenes.Count)
                throw new ArgumentException($"Scene with build index {buildIndex} couldn't be loaded because it has not been added to the build settings");
            pendingScene = buildIndex;
        }

        private static void LoadNow(int index)
        {
            pendingScene = -1;
            unloading = true;
            foreach (GameObject go in objects.ToArray())
                if (go != null && go.transform.parent == null && !go.KeepOnLoad) DestroyNow(go);
            pendingDestroy.RemoveAll(p => p.target == null);
            unloading = false;

            ActiveScene = new Scene(nextSceneHandle++, scenes[index].name, index);
            Time.LevelLoaded();
            deferDepth++;
            try
            {
                Guard(scenes[index].build);
                // A scene's objects come from its file: serialized fields are never null there.
                foreach (GameObject go in objects.ToArray())
                    foreach (Component c in go.Components)
                        if (go.SceneHandle == ActiveScene.handle && c is MonoBehaviour && c.GetType().Assembly != typeof(Engine).Assembly) Cloner.Normalize(c);
            }
            finally { EndDefer(); }
            SceneManager.RaiseSceneLoaded(ActiveScene);
        }

        internal static Scene SceneOf(GameObject root)
        {
            if (root.KeepOnLoad) return new Scene(-1, "DontDestroyOnLoad", -1);
            if (root.SceneHandle != ActiveScene.handle) return default;
            return unloading ? new Scene(ActiveScene.handle, ActiveScene.name, ActiveScene.buildIndex, false) : ActiveScene;
        }

        internal static void BeginDefer() => deferDepth++;

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            foreach (Behaviour b in Snapshot())
                if (!b.Awoken && !b.gameObject.IsAsset) Sync(b);
        }

        internal static void Register(GameObject go)
        {
            if (!go.IsAsset) objects.Add(go);
        }

        internal static void Added(Component component)
        {
            if (!(component is Behaviour b)) return;
            b.CreationIndex = ++creationCounter;
            if (component.gameObject.IsAsset) return;
            int order = ExecutionOrder(b);
            int at = behaviours.FindLastIndex(other => ExecutionOrder(other) <= order) + 1;
            behaviours.Insert(at, b);
            Sync(b);
        }

        private static int ExecutionOrder(Behaviour b)
            => b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        /// <summary>Brings a behaviour's Awake, OnEnable and OnDisable up to date with its object's state.</summary>
        internal static void Sync(Behaviour b)
        {
            if (b.IsDestroyed || b.gameObject.IsAsset || deferDepth > 0) return;
            bool live = b.gameObject.activeInHierarchy;
            if (live && !b.Awoken)
            {
                b.Awoken = true;
                Call(b, "Awake");
                if (b.IsDestroyed) return;
                live = b.gameObject.activeInHierarchy;
            }
            bool shouldRun = live && b.enabled;
            if (shouldRun && !b.InLoop)
            {
                b.InLoop = true;
                Call(b, "OnEnable");
            }
            else if (!shouldRun && b.InLoop)
            {
                b.InLoop = false;
                Call(b, "OnDisable");
            }
            if (!live) StopCoroutines(b);
        }

        internal static void SyncHierarchy(GameObject go)
        {
            foreach (Component c in go.Components.ToArray())
                if (c is Behaviour b) Sync(b);
            foreach (Transform child in go.transform.Children.ToArray()) SyncHierarchy(child.gameObject);
        }

        private static void StopCoroutines(Behaviour b)
        {
            foreach (Coroutine c in Coroutines)
                if (c.Owner == b) c.Done = true;
        }

        internal static void ScheduleDestroy(Object target, float delay)
            => pendingDestroy.Add((target, delay > 0f ? Time.time + delay : float.NegativeInfinity));

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (GameObject g in all)
                        foreach (Component c in g.Components.ToArray())
                            if (c is Behaviour b && b.InLoop) { b.InLoop = false; Call(b, "OnDisable"); }
                    foreach (GameObject g in all)
                        foreach (Component c in g.Components.ToArray())
                            if (c is Behaviour b && b.Awoken && !b.IsDestroyed) { Call(b, "OnDestroy"); }
                    go.transform.parent?.Children.Remove(go.transform);
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.Components) Forget(c);
                        g.IsDestroyed = true;
                        objects.Remove(g);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component of '" + target.name + "'.");
                    break;
                case Component component:
                    if (component is Behaviour behaviour)
                    {
                        if (behaviour.InLoop) { behaviour.InLoop = false; Call(behaviour, "OnDisable"); }
                        if (behaviour.Awoken) Call(behaviour, "OnDestroy");
                    }
                    component.gameObject.Components.Remove(component);
                    Forget(component);
                    break;
                default:
                    target.IsDestroyed = true;
                    break;
            }
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.Children) Collect(child.gameObject, into);
        }

        private static void Forget(Component c)
        {
            c.IsDestroyed = true;
            if (c is Behaviour b)
            {
                behaviours.Remove(b);
                StopCoroutines(b);
                if (b is MonoBehaviour mb) Invokes.RemoveAll(i => i.Owner == mb);
            }
        }

        internal static IEnumerable<T> FindAll<T>(bool includeInactive)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.IsDestroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T self) yield return self;
                foreach (Component c in go.Components.ToArray())
                    if (c is T t && !c.IsDestroyed) yield return t;
            }
        }

        /// <summary>Every live scene object, roots and children, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>Calls a message method (Awake, Update, an Invoke target...) by name; an exception is logged, as Unity does.</summary>
        internal static object Call(Component target, string method)
        {
            MethodInfo info = Method(target.GetType(), method);
            if (info == null) return null;
            try
            {
                return info.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
