// Stand-in for the Unity engine's player loop: runs the lifecycle messages, coroutines, invokes and deferred
// destruction frame by frame, and is the entry point for the host (frames, scene builders, quitting).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the host drives: frames, game time, scene builders, quitting.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly List<(MonoBehaviour target, string method, float time)> pendingInvokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<GameObject> building = new List<GameObject>();
        static int buildDepth;
        internal static readonly List<AsyncOperation> pendingLoads = new List<AsyncOperation>();

        /// <summary>The game time that one frame advances.</summary>
        public static float FrameDuration = 0.02f;

        /// <summary>Set by Application.Quit; the host ends the run when it sees it.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string sceneName, Action builder) => sceneBuilders[sceneName] = builder;
        public static bool HasScene(string sceneName) => sceneBuilders.ContainsKey(sceneName);

        /// <summary>Loads a scene at once: the host's first scene.</summary>
        public static void LoadScene(string sceneName) => SceneManagement.SceneManager.Load(sceneName);

        internal static void BuildScene(string sceneName) => Build(sceneBuilders[sceneName]);

        /// <summary>Live objects of the loaded scenes, roots first in creation order (prefabs left out).</summary>
        public static IEnumerable<GameObject> SceneObjects => Objects.Where(g => Object.Alive(g) && !IsAsset(g)).ToList();

        /// <summary>A prefab: an object outside every scene, never awoken, kept across loads, cloned by Instantiate.</summary>
        public static GameObject NewPrefab(string prefabName)
        {
            return new GameObject(prefabName, false) { asset = true, persistent = true };
        }

        /// <summary>Runs a scene builder with the lifecycle held back, then awakes what it made, as a scene load does.</summary>
        public static void Build(Action builder)
        {
            buildDepth++;
            try { builder(); }
            finally { EndBuild(); }
        }

        /// <summary>Sets a serialized field by name, as a scene file does (private [SerializeField] fields too).</summary>
        public static void Assign(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Lifecycle.Flags | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static void BeginBuild() => buildDepth++;

        internal static void EndBuild()
        {
            if (--buildDepth > 0) return;
            List<GameObject> made = building.ToList();
            building.Clear();
            foreach (GameObject go in made)
                if (Object.Alive(go) && go.activeInHierarchy) Lifecycle.Activate(go);
        }

        internal static bool Building => buildDepth > 0;

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
            if (Building) building.Add(go);
        }

        /// <summary>Whether the object is a blank made for a field that the scene left unassigned (or lies under one).</summary>
        public static bool IsPlaceholder(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parentRef)
                if (t.gameObject.placeholder) return true;
            return false;
        }

        internal static bool IsAsset(GameObject go) => go.transform.root.gameObject.asset;

        internal static int RootIndex(Transform t) => Objects.Where(g => g.transform.parentRef == null).ToList().IndexOf(t.gameObject);

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in Objects.ToList())
            {
                if (!Object.Alive(go) || IsAsset(go) || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToList())
                    if (Object.Alive(c) && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (Object asset in Content.All.ToList())
                if (type.IsInstanceOfType(asset) && Object.Alive(asset)) yield return asset;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            Time.Advance(FrameDuration);
            foreach (AsyncOperation op in pendingLoads.ToList())
                if (op.allowSceneActivation)
                {
                    pendingLoads.Remove(op);
                    SceneManagement.SceneManager.Load(op.sceneName);
                    op.Complete();
                }
            foreach (MonoBehaviour b in Behaviours())
                if (b.awoken && !b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Lifecycle.Send(b, "Start");
                }
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Lifecycle.Send(b, "Update");
            RunInvokes();
            Coroutines.RunFrame(false);
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Lifecycle.Send(b, "LateUpdate");
            Coroutines.RunFrame(true);
            RunDestroys();
            InputSystem.InputSystem.ReleaseHeld();
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime + FrameDuration / 2 < end && !QuitRequested) Frame();
        }

        /// <summary>Quits as the engine does: OnApplicationQuit, then every object is torn down.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.gameObject.activeInHierarchy) Lifecycle.Send(b, "OnApplicationQuit");
            foreach (GameObject go in Objects.ToList())
                if (Object.Alive(go) && go.transform.parentRef == null && !IsAsset(go)) DestroyNow(go);
            PlayerPrefs.Save();
        }

        /// <summary>Forgets every object, scene, pending call and asset: a fresh engine, for the next start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            foreach (Object asset in Content.All) asset.destroyed = true;
            Objects.Clear();
            sceneBuilders.Clear();
            pendingDestroys.Clear();
            pendingInvokes.Clear();
            pendingLoads.Clear();
            building.Clear();
            buildDepth = 0;
            QuitRequested = false;
            Coroutines.Clear();
            Content.Clear();
            SceneManagement.SceneManager.activeSceneName = "";
            Time.ResetClock();
            PlayerPrefs.Reload();
            Application.ClearHandlers();
            EventSystems.EventSystem.ResetStatics();
            InputSystem.InputSystem.Reset();
            I2.Loc.LocalizationManager.Reset();
            Steamworks.SteamAPI.Reset();
            Galaxy.Api.GalaxyInstance.Reset();
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects.ToList())
            {
                if (!Object.Alive(go) || !go.activeInHierarchy || IsAsset(go)) continue;
                foreach (Component c in go.components)
                    if (c is MonoBehaviour b && Object.Alive(b)) list.Add(b);
            }
            return list;
        }

        internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroys.Add((obj, Time.time + delay));

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay) =>
            pendingInvokes.Add((target, method, Time.time + delay));

        static void RunInvokes()
        {
            foreach (var inv in pendingInvokes.ToList())
            {
                if (inv.time > Time.time + 1e-5f) continue;
                pendingInvokes.Remove(inv);
                if (Object.Alive(inv.target)) Lifecycle.Send(inv.target, inv.method);
            }
        }

        static void RunDestroys()
        {
            foreach (var d in pendingDestroys.ToList())
            {
                if (d.time > Time.time + 1e-5f) continue;
                pendingDestroys.Remove(d);
                if (Object.Alive(d.target)) DestroyNow(d.target);
            }
            Objects.RemoveAll(g => g.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go, go.activeInHierarchy);
                    go.transform.parentRef?.children.Remove(go.transform);
                    go.transform.parentRef = null;
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component.");
                    break;
                case Component c:
                    DestroyComponent(c, c.gameObject.activeInHierarchy);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    Lifecycle.Send(obj, "OnDisable");
                    Lifecycle.Send(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go, bool active)
        {
            foreach (Transform child in go.transform.children.ToList())
                DestroyTree(child.gameObject, active && child.gameObject.activeSelf);
            foreach (Component c in go.components.ToList()) DestroyComponent(c, active);
            go.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour m) m.StopAllCoroutines();
            if (c is Behaviour b && b.awoken)
            {
                Lifecycle.Disable(b);
                Lifecycle.Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }
    }

    /// <summary>Sends the lifecycle messages, found by name as the engine finds them.</summary>
    internal static class Lifecycle
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(message, Flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, message)] = m;
        }

        /// <summary>Sends a message with no arguments; an IEnumerator result runs as a coroutine.</summary>
        internal static void Send(Object target, string message)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, null);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Sends a message with one argument to every live behaviour that has it.</summary>
        internal static void Broadcast(string message, object argument)
        {
            foreach (MonoBehaviour b in Engine.Behaviours())
            {
                MethodInfo m = b.GetType().GetMethod(message, Flags, null, new[] { argument.GetType() }, null);
                if (m == null) continue;
                try { m.Invoke(b, new[] { argument }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject;
            if (Engine.Building || Engine.IsAsset(go) || !go.activeInHierarchy) return;
            Wake(c);
        }

        static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.awoken) return;
            b.awoken = true;
            Placeholders.Fill(b);
            Send(b, "Awake");
            Enable(b);
        }

        static void Enable(Behaviour b)
        {
            if (!b.awoken || b.enabledSent || !b.enabled || !Object.Alive(b) || !b.gameObject.activeInHierarchy) return;
            b.enabledSent = true;
            Send(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledSent) return;
            b.enabledSent = false;
            Send(b, "OnDisable");
        }

        /// <summary>Wakes a tree that has become active: Awake the first time, then OnEnable, parents first.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (!Object.Alive(c) || !go.activeInHierarchy || !(c is Behaviour b)) continue;
                if (!b.awoken) Wake(b);
                else Enable(b);
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf && Object.Alive(child.gameObject)) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour m) m.StopAllCoroutines();
                if (c is Behaviour b) Disable(b);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (Engine.Building || Engine.IsAsset(go)) return;
            if (active) Activate(go);
            else Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled) Enable(b);
            else Disable(b);
        }
    }
}
