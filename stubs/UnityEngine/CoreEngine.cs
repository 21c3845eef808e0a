// Stand-in for the Unity engine's player loop, coroutines, Time, scenes (SceneManager) and Resources: the host
// (example or test) builds scenes in code and calls Engine.Step to run frames; as in Unity, a script's exception is
// logged and the frame goes on. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Timer> invokes = new List<Timer>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly List<Component> toAwake = new List<Component>();
        static List<Action> later = new List<Action>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static int building;
        static string pendingScene;
        static AsyncOperation pendingLoad;
        internal static int frame;

        public static event Action Resetting;
        public static event Action FrameEnded;

        public static void Reset()
        {
            foreach (var go in objects.ToList()) { go.destroyed = true; go.components.ForEach(c => c.destroyed = true); }
            objects.Clear(); invokes.Clear(); coroutines.Clear(); doomed.Clear(); toAwake.Clear(); later.Clear();
            scenes.Clear(); resources.Clear();
            building = 0; pendingScene = null; pendingLoad = null; frame = 0;
            Time.time = 0f; Time.deltaTime = 0f;
            SceneManager.active = new Scene { name = "" };
            Physics.touching.Clear();
            Resetting?.Invoke();
        }

        public static void AddScene(string name, Action build) { scenes[name] = build; }
        public static void AddResource(string path, Object asset) { resources[path] = asset; }

        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name) { prefab = true };
            objects.Remove(go);
            return go;
        }

        // Builds objects as a scene is loaded: their Awakes run when the build ends, after every field is set.
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { EndBuild(); }
        }

        internal static void EndBuild()
        {
            if (--building > 0) return;
            while (toAwake.Count > 0)
            {
                var c = toAwake[0];
                toAwake.RemoveAt(0);
                if (!c.awoken && !c.destroyed && c.gameObject.activeInHierarchy)
                {
                    c.awoken = true;
                    Call(c, "Awake");
                }
            }
        }

        internal static void AwakeLater(Component c)
        {
            if (c.awoken || toAwake.Contains(c)) return;
            toAwake.Add(c);
            if (building == 0) EndBuild2();
        }

        static void EndBuild2() { building++; EndBuild(); }

        internal static void AwakeHierarchy(GameObject go)
        {
            building++;
            foreach (var c in go.GetComponentsInChildren<Component>()) AwakeLater(c);
            EndBuild();
        }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(go => go.live).ToList(); }

        public static void Later(Action a) { later.Add(a); }

        public static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in Behaviours()) Call(mb, message, args);
        }

        static List<MonoBehaviour> Behaviours()
        {
            return LiveObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<MonoBehaviour>()).ToList();
        }

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            string key = type.FullName + ":" + name + ":" + argc;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc);
            }
            return methods[key] = found;
        }

        // Calls the message of that name on a component, as the engine sends its messages; false when it has none.
        internal static bool Call(object target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args.Length);
            if (m == null) return false;
            Safely(() =>
            {
                object result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            });
            return true;
        }

        // As the engine does, a script's exception is logged and the frame goes on with the next script.
        internal static void Safely(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += dt) Step(dt);
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds = 60f, float dt = 0.02f)
        {
            for (float t = 0f; t < maxSeconds && !done(); t += dt) Step(dt);
            return done();
        }

        public static void Step(float dt = 0.02f)
        {
            frame++;
            Time.deltaTime = dt;
            Time.time += dt;
            var calls = later;
            later = new List<Action>();
            foreach (var a in calls) Safely(a);

            foreach (var mb in Behaviours().Where(b => b.enabled && !b.started && b.awoken && !b.destroyed))
            {
                mb.started = true;
                Call(mb, "Start");
            }
            // FixedUpdate runs exactly once per Step, and Time.deltaTime there is that Step's dt.
            // Unity instead runs FixedUpdate zero or more times a frame on its fixed timestep, and
            // deltaTime returns fixedDeltaTime inside it.
            foreach (var mb in Behaviours().Where(b => b.enabled && b.started)) Call(mb, "FixedUpdate");
            Resume(y => y is WaitForFixedUpdate);
            Physics.Step(dt);
            foreach (var mb in Behaviours().Where(b => b.enabled && b.started && !b.destroyed)) Call(mb, "Update");
            foreach (var t in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(t);
                if (t.owner) Call(t.owner, t.method);
            }
            Resume(y => y == null || y is WaitForSeconds w && w.until <= Time.time || y is Coroutine c && c.done || y is AsyncOperation op && op.isDone);
            Resume(y => y is WaitForEndOfFrame);

            foreach (var d in doomed.Where(d => d.Value <= Time.time).ToList())
            {
                doomed.Remove(d);
                DestroyNow(d.Key);
            }
            if (pendingScene != null) LoadNow();
            FrameEnded?.Invoke();
        }

        static void Resume(Func<object, bool> ready)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.frame >= frame && !(co.current is WaitForEndOfFrame) || !ready(co.current)) continue;
                Advance(co);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            if (!co.owner || !co.owner.gameObject.activeInHierarchy)
            {
                Finish(co);
                return;
            }
            co.frame = frame;
            bool more = false;
            Safely(() => more = co.routine.MoveNext());
            if (!more)
            {
                Finish(co);
                return;
            }
            object y = co.routine.Current;
            if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
            if (y is IEnumerator nested) y = co.owner.StartCoroutine(nested);
            co.current = y;
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner && (which == null || which(c))).ToList()) Finish(co);
        }

        internal static void DestroyLater(Object obj, float when)
        {
            doomed.Add(new KeyValuePair<Object, float>(obj, when));
        }

        static void DestroyNow(Object obj)
        {
            if (obj is Component c)
            {
                c.destroyed = true;
                if (c.gameObject != null) c.gameObject.components.Remove(c);
                return;
            }
            if (!(obj is GameObject go) || go.destroyed) return;
            foreach (Transform child in go.transform) DestroyNow(child.gameObject);
            go.destroyed = true;
            foreach (var comp in go.components) comp.destroyed = true;
            go.transform.Detach();
            objects.Remove(go);
            coroutines.RemoveAll(co => co.owner.gameObject == go);
            invokes.RemoveAll(i => i.owner.gameObject == go);
        }

        internal static void LoadScene(string name, AsyncOperation op)
        {
            pendingScene = name;
            pendingLoad = op;
        }

        static void LoadNow()
        {
            string name = pendingScene;
            AsyncOperation op = pendingLoad;
            pendingScene = null;
            pendingLoad = null;
            foreach (var go in objects.Where(o => o.transform.parent == null && !o.persistent && !o.prefab).ToList()) DestroyNow(go);
            SceneManager.active = new Scene { name = name };
            if (scenes.TryGetValue(name, out Action build)) Build(build);
            if (op != null) op.isDone = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object current;
        internal bool done;
        internal int frame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            Engine.resources.TryGetValue(path, out Object asset);
            return asset;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene { name = "" };

        public static Scene GetActiveScene() { return active; }
        /// <summary>
        /// A name with no AddScene entry still destroys the current root objects at the end of the
        /// Step and renames the active scene, building nothing. Unity logs an error for a scene it
        /// cannot load and keeps the current one.
        /// </summary>
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // The load is carried out at the end of the Step that requested it, so isDone is
            // already true by the next frame. In Unity an asynchronous load usually spans several
            // frames and reports progress along the way.
            var op = new AsyncOperation();
            Engine.LoadScene(sceneName, op);
            return op;
        }
    }
}
