// Plays the engine's part: this class is not Unity's. It holds the scene of the Unity stand-in and
// steps its loop (Time advances, then FixedUpdate, Update, LateUpdate, then pending Destroys).
// Tests and the example call it; nothing in src/ does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Scene owns every live GameObject and a queue of timed destroys, and Step drives it.
    /// Callbacks are found by name through a cached reflection lookup and run in
    /// DefaultExecutionOrder, then creation order. Each callback reaches only components that are
    /// active and enabled. Clone copies a hierarchy, points references into the copy and then wakes
    /// it. Reset marks everything destroyed without calling OnDisable or OnDestroy.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>Exceptions thrown by callbacks; as in Unity they are logged and the frame goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        static float fixedAccumulator;

        /// <summary>Steps one frame of the fixed time step.</summary>
        public static void Step() { Step(Time.fixedDeltaTime); }

        public static void Step(float dt)
        {
            Time.frameCount++;
            // Time.time, deltaTime and the fixed steps advance by the raw dt and ignore
            // Time.timeScale here, whereas Unity scales all of them by timeScale.
            Time.time += dt; Time.unscaledTime += dt;
            Time.deltaTime = dt; Time.unscaledDeltaTime = dt;
            Scene.RunStarts();
            fixedAccumulator += dt;
            // This catch-up loop has no cap, so one large dt runs as many FixedUpdates as it spans
            // (dt 1 with a 0.02 step gives about 50), where Unity stops at Time.maximumDeltaTime.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Scene.Broadcast("FixedUpdate");
            }
            Time.deltaTime = dt;
            Scene.RunStarts();
            Scene.Broadcast("Update");
            Scene.Broadcast("LateUpdate");
            Scene.RunDestroys();
        }

        /// <summary>Steps whole frames until the given seconds have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / Time.fixedDeltaTime));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Empties the scene (what it held now reads as destroyed) and sets the clock back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Scene.objects)
            {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
            Scene.objects.Clear();
            Scene.pendingDestroy.Clear();
            Exceptions.Clear();
            Debug.messages.Clear();
            fixedAccumulator = 0f;
            Time.time = Time.unscaledTime = Time.fixedTime = 0f;
            Time.deltaTime = Time.unscaledDeltaTime = Time.fixedDeltaTime = 0.02f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Scene.RaiseReset();
        }

        /// <summary>Raised by Reset so other stand-ins can clear their own static state.</summary>
        public static event Action Resetting;
        internal static void OnResetting() { if (Resetting != null) Resetting(); }
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static void RaiseReset() { EngineLoop.OnResetting(); }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            methods[key] = found;
            return found;
        }

        internal static void Call(Component c, string name)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e)
            {
                EngineLoop.Exceptions.Add(e.InnerException);
                Debug.LogError(e.InnerException);
            }
        }

        static bool Live(Component c)
        {
            if (c.destroyed || c.owner == null || !c.owner.activeInHierarchy) return false;
            var b = c as Behaviour;
            return b == null || b.selfEnabled;
        }

        /// <summary>Awake, then OnEnable when enabled; only once, and only on an active object.</summary>
        internal static void Wake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            Call(c, "Awake");
            if (Live(c)) Call(c, "OnEnable");
        }

        internal static List<KeyValuePair<Component, bool>> Snapshot(GameObject root)
        {
            var list = new List<KeyValuePair<Component, bool>>();
            Gather(root.transform, list);
            return list;
        }
        static void Gather(Transform t, List<KeyValuePair<Component, bool>> list)
        {
            foreach (Component c in t.gameObject.components) list.Add(new KeyValuePair<Component, bool>(c, Live(c)));
            foreach (Transform child in t.children) Gather(child, list);
        }

        /// <summary>Calls Awake/OnEnable or OnDisable on whatever changed activity since the snapshot.</summary>
        internal static void Reconcile(List<KeyValuePair<Component, bool>> before)
        {
            foreach (var entry in before)
            {
                Component c = entry.Key;
                if (c.destroyed) continue;
                bool now = Live(c);
                if (!c.awoken) { if (c.owner.activeInHierarchy) Wake(c); continue; }
                if (now && !entry.Value) Call(c, "OnEnable");
                else if (!now && entry.Value) Call(c, "OnDisable");
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list.OrderBy(Order).ThenBy(b => b.id);
        }
        static int Order(MonoBehaviour b)
        {
            var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(b.GetType(), typeof(DefaultExecutionOrder));
            return a == null ? 0 : a.order;
        }

        internal static void RunStarts()
        {
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && b.awoken && Live(b)) { b.started = true; Call(b, "Start"); }
        }

        internal static void Broadcast(string name)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && Live(b)) Call(b, name);
        }

        internal static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.Value <= Time.time + 1e-6f).ToList();
            pendingDestroy.RemoveAll(p => p.Value <= Time.time + 1e-6f);
            foreach (var p in due) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            var go = obj as GameObject;
            if (go != null)
            {
                var all = Snapshot(go);
                foreach (var e in all) if (e.Value && e.Key.awoken) Call(e.Key, "OnDisable");
                foreach (var e in all) if (e.Key.awoken) Call(e.Key, "OnDestroy");
                foreach (var e in all) { e.Key.destroyed = true; objects.Remove(e.Key.owner); e.Key.owner.destroyed = true; }
                Transform t = go.transform;
                if (t.parentTransform != null) t.parentTransform.children.Remove(t);
                return;
            }
            var c = obj as Component;
            if (c != null)
            {
                // Destroying a Transform takes its whole GameObject with it here; Unity refuses to
                // destroy a Transform and logs an error instead.
                if (c is Transform) { DestroyNow(c.owner); return; }
                if (Live(c) && c.awoken) Call(c, "OnDisable");
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c.owner.components.Remove(c);
                return;
            }
            obj.destroyed = true;
        }

        internal static Object Clone(Object original, Transform parent)
        {
            return Clone(original, parent, null, null);
        }
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.owner;
            if (source == null)
            {
                Object copy = (Object)memberwiseClone.Invoke(original, null);
                copy.id = Object.NextId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneObject(source, map);
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            if (parent != null) { rt.parentTransform = parent; parent.children.Add(rt); }
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            foreach (var pair in map)
                if (pair.Value is Component && !(pair.Value is Transform)) Remap(pair.Value, pair.Value.GetType(), map, 0);
            foreach (var e in Snapshot(root)) if (e.Key.owner.activeInHierarchy) Wake(e.Key);
            Object result;
            map.TryGetValue(original, out result);
            return result;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.selfActive = src.selfActive; go.layer = src.layer;
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // whereas Unity's Instantiate carries over only serialized fields.
                var copy = (Component)memberwiseClone.Invoke(c, null);
                copy.id = Object.NextId();
                copy.awoken = copy.started = false;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneObject(child.gameObject, map);
                cc.transform.parentTransform = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        static void Remap(object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type ty = type; ty != null && ty != typeof(Component) && ty != typeof(Behaviour) && ty != typeof(MonoBehaviour) && ty != typeof(object); ty = ty.BaseType)
                foreach (FieldInfo f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    object v = f.GetValue(target);
                    object mapped = MapValue(v, f.FieldType, map, depth);
                    if (!ReferenceEquals(mapped, v)) f.SetValue(target, mapped);
                }
        }

        static object MapValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            var o = v as Object;
            if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : v; }
            var array = v as Array;
            if (array != null && array.Rank == 1 && !array.GetType().GetElementType().IsPrimitive)
            {
                var copy = (Array)array.Clone();
                Type et = array.GetType().GetElementType();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(copy.GetValue(i), et, map, depth), i);
                return copy;
            }
            Type t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                foreach (object item in (IList)v) list.Add(MapValue(item, et, map, depth));
                return list;
            }
            if (depth < 4 && t.IsClass && t.IsSerializable && !(v is string) && !(v is Delegate))
            {
                object copy = memberwiseClone.Invoke(v, null);
                Remap(copy, t, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}
