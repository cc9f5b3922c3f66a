// Stand-in for the Unity engine: the frame loop, life cycle, messages, cloning and scene loading.
// Host-side API (not Unity's), class EngineHost:
//   RegisterScene(name, build)  build() creates the scene's roots; the scene index is the registration order.
//   Frame() / Frames(n)         one frame: Time += 0.05; WWWs done; Start; Update; coroutines; Invoke; Destroy;
//                               WaitForEndOfFrame coroutines; Destroy; then a LoadLevel asked for during the frame.
//                               A WWW always completes at the start of the first frame after its creation
//                               (Frame waits up to 12 s for the transfer), so runs are reproducible.
//   Roots                       live root objects (scene and DontDestroyOnLoad), prefabs excluded.
//   NewPrefab(name)             an asset root: not in Roots, gets no life-cycle calls, survives LoadLevel; objects
//                               parented under it (parent first, then add components) stay dormant. Instantiate
//                               of it (or of any of its components) gives a live copy; Awake/OnEnable run on return.
//   QuitRequested               set by Application.Quit().
//   Reset()                     destroys everything (OnDisable/OnDestroy run), clears scenes, pending work and Time.
#pragma warning disable SYSLIB0050 // [Serializable] and [NonSerialized] drive the Unity-style clone
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static void RegisterScene(string name, Action build)
        {
            int i = Engine.scenes.FindIndex(s => s.Key == name);
            if (i < 0) Engine.scenes.Add(new KeyValuePair<string, Action>(name, build));
            else Engine.scenes[i] = new KeyValuePair<string, Action>(name, build);
        }
        public static void Frame() { Engine.Frame(); }
        public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
        public static IEnumerable<GameObject> Roots { get { return Engine.objects.Where(g => g.transform._parent == null && g.Live).ToArray(); } }
        public static GameObject NewPrefab(string name) { return new GameObject(name) { asset = true }; }
        public static bool QuitRequested { get; internal set; }
        public static void Reset()
        {
            foreach (var g in Engine.objects.Where(g => g.transform._parent == null).ToArray()) Engine.DestroyGo(g);
            Engine.objects.Clear(); Engine.behaviours.Clear(); Engine.coroutines.Clear(); Engine.invokes.Clear();
            Engine.destroys.Clear(); Engine.starts.Clear(); Engine.www.Clear(); Engine.scenes.Clear();
            Engine.pendingLevel = null; Engine.inFrame = false;
            Time.Reset(); QuitRequested = false;
            Application.loadedLevel = -1; Application.loadedLevelName = "";
            Resources.cache.Clear(); PlayerPrefs.Unload();
        }
    }

    static class Engine
    {
        internal class Inv { public MonoBehaviour mb; public string name; public double at; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> starts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Inv> invokes = new List<Inv>();
        internal static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        internal static readonly List<WWW> www = new List<WWW>();
        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static string pendingLevel;
        internal static bool inFrame, endPhase;

        internal static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("EngineHost.Frame() called during a frame");
            inFrame = true;
            try
            {
                Time.Advance();
                foreach (var w in www.ToArray()) { w.Publish(); www.Remove(w); }
                foreach (var mb in starts.ToArray())
                {
                    starts.Remove(mb);
                    mb.startQueued = false;
                    if (!mb.running || mb.started) continue;
                    mb.started = true;
                    if (Call(mb, "Start", null) is IEnumerator e) mb.StartCoroutine(e);
                }
                // Only Update runs each frame. Unlike Unity, no LateUpdate or FixedUpdate method
                // is ever called.
                RunUpdates("Update");
                RunCoroutines();
                foreach (var i in invokes.ToArray())
                {
                    if (i.mb._dead) { invokes.Remove(i); continue; }
                    if (Time.now + 1e-6 < i.at) continue;
                    invokes.Remove(i);
                    Call(i.mb, i.name, null);
                }
                RunDestroys();
                endPhase = true;
                RunCoroutines();
                RunDestroys();
            }
            finally { inFrame = endPhase = false; }
            if (pendingLevel != null) { var l = pendingLevel; pendingLevel = null; LoadLevel(l); }
        }

        static void RunUpdates(string method)
        {
            foreach (var mb in behaviours.Where(b => b.running && b.started && Methods(b.GetType(), method).Any(m => m.P == null)).ToArray())
                if (mb.running) Call(mb, method, null);
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && Ready(c)) Step(c);
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c)
        {
            if (c.wait is WaitForEndOfFrame) return endPhase && Time.frameCount >= c.endFrame;
            if (endPhase || Time.frameCount <= c.frame) return false;
            if (c.wait is WaitForSeconds) return Time.now + 1e-6 >= c.until;
            if (c.wait is Coroutine o) return o.done;
            return true;
        }

        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    foreach (var p in coroutines.Where(p => p.wait == c && !p.done && Time.frameCount > p.frame).ToArray()) Step(p);
                    return;
                }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator e) { c.stack.Push(e); continue; }
                c.wait = y;
                c.frame = Time.frameCount;
                c.endFrame = inFrame && !endPhase ? Time.frameCount : Time.frameCount + 1;
                if (y is WaitForSeconds w) c.until = Time.now + w.seconds;
                return;
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb) { foreach (var c in coroutines) if (c.owner == mb) c.done = true; }

        // --- life cycle ---

        internal static Component Add(GameObject go, Type t)
        {
            if (go._dead) return null;
            if (t == typeof(MonoBehaviour)) { Debug.LogError("AddComponent asking for invalid type MonoBehaviour"); return null; }
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req == null || go.GetComponent(req) != null) continue;
                    if (req.IsAbstract || req.IsInterface) Debug.LogError("Cannot add required abstract component " + req.Name + " for " + t.Name);
                    else Add(go, req);
                }
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(go, c);
            if (c is MonoBehaviour mb) Refresh(mb);
            return c;
        }

        static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.comps.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        internal static List<GameObject> Tree(GameObject g)
        {
            var l = new List<GameObject> { g };
            for (int i = 0; i < l.Count; i++) l.AddRange(l[i].transform.kids.Select(k => k.go));
            return l;
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (var x in Tree(g))
                foreach (var mb in x.comps.OfType<MonoBehaviour>().ToArray()) Refresh(mb);
        }

        static bool Active(MonoBehaviour mb) { return !mb._dead && mb.go.Live && mb.go.activeInHierarchy; }

        internal static void Refresh(MonoBehaviour mb)
        {
            if (Active(mb) && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake", null);
            }
            bool act = Active(mb), run = act && mb._enabled;
            if (run && !mb.running)
            {
                mb.running = true;
                Call(mb, "OnEnable", null);
                if (!mb.started && !mb.startQueued && mb.running) { mb.startQueued = true; starts.Add(mb); }
            }
            else if (!run && mb.running)
            {
                mb.running = false;
                Call(mb, "OnDisable", null);
            }
            if (!act) StopCoroutines(mb);
        }

        internal static void Destroy(Object o, float t)
        {
            if (!o) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            destroys.Add(new KeyValuePair<Object, double>(o, Time.now + t));
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToArray())
                if (Time.now + 1e-6 >= d.Value) { destroys.Remove(d); DestroyNow(d.Key); }
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g) DestroyGo(g);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    mb._dead = true;
                    Refresh(mb);
                    if (mb.awoken) Call(mb, "OnDestroy", null);
                    behaviours.Remove(mb);
                    invokes.RemoveAll(i => i.mb == mb);
                }
                c._dead = true;
                c.go.comps.Remove(c);
            }
            else o._dead = true;
        }

        internal static void DestroyGo(GameObject g)
        {
            if (g._dead) return;
            var all = Tree(g);
            foreach (var x in all) x.dying = true;
            var mbs = all.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToArray();
            foreach (var mb in mbs) Refresh(mb);
            foreach (var mb in mbs) if (mb.awoken && !mb._dead) Call(mb, "OnDestroy", null);
            g.transform._parent?.kids.Remove(g.transform);
            foreach (var x in all)
            {
                x._dead = true;
                foreach (var c in x.comps) { c._dead = true; if (c is MonoBehaviour mb) behaviours.Remove(mb); }
                objects.Remove(x);
            }
            invokes.RemoveAll(i => i.mb._dead);
        }

        // --- reflection: messages and life-cycle methods, private ones included, base classes too ---

        // Per type and name: the methods with at most one parameter (P = its type, null when none), most derived first.
        internal struct M { public MethodInfo I; public Type P; }
        static readonly Dictionary<(Type, string), M[]> methodCache = new Dictionary<(Type, string), M[]>();

        static M[] Methods(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var r)) return r;
            var l = new List<M>();
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = m.GetParameters();
                    if (m.Name == name && ps.Length <= 1 && !m.ContainsGenericParameters) l.Add(new M { I = m, P = ps.Length == 0 ? null : ps[0].ParameterType });
                }
            return methodCache[(type, name)] = l.ToArray();
        }

        // Messages: a 0-parameter method takes any call; a 1-parameter one a matching value (or its default when none).
        // Life-cycle calls (strict) only take an exact match.
        static bool Invoke(MonoBehaviour mb, string name, object arg, bool strict, out object result)
        {
            result = null;
            var ms = Methods(mb.GetType(), name);
            var m = arg == null ? null : ms.FirstOrDefault(x => x.P != null && x.P.IsInstanceOfType(arg)).I;
            var args = m == null ? null : new[] { arg };
            if (m == null && (arg == null || !strict)) m = ms.FirstOrDefault(x => x.P == null).I;
            if (m == null && arg == null && !strict && ms.Length > 0)
            {
                m = ms[0].I;
                args = new[] { ms[0].P.IsValueType ? Activator.CreateInstance(ms[0].P) : null };
            }
            if (m == null) return false;
            try { result = m.Invoke(mb, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            return true;
        }

        static object Call(MonoBehaviour mb, string name, object arg)
        {
            Invoke(mb, name, arg, true, out var r);
            return r;
        }

        internal static bool Send(GameObject g, string name, object arg)
        {
            if (!g.Live || !g.activeInHierarchy) return false;
            bool got = false;
            foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray())
                if (!mb._dead) got |= Invoke(mb, name, arg, false, out _);
            return got;
        }

        internal static IEnumerable<Object> Find(Type t)
        {
            return objects.Where(g => g.Live && g.activeInHierarchy)
                .SelectMany(g => g.comps.Cast<Object>().Prepend(g)).Where(o => t.IsInstanceOfType(o)).ToArray();
        }

        // --- scenes ---

        internal static void LoadLevel(string name)
        {
            if (inFrame) { pendingLevel = name; return; }
            int idx = scenes.FindIndex(s => s.Key == name);
            if (idx < 0) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered."); return; }
            foreach (var g in EngineHost.Roots.Where(g => !g.ddol)) DestroyGo(g);
            Application.loadedLevel = idx;
            Application.loadedLevelName = name;
            scenes[idx].Value();
            foreach (var g in objects.ToArray())
                if (g.Live && g.activeInHierarchy)
                    foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray()) if (!mb._dead) Call(mb, "OnLevelWasLoaded", idx);
        }

        // --- Instantiate: Unity-style serialization copy of a whole hierarchy ---

        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null) return original.ShallowCopy();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var dst = CopyTree(src, null, map);
            dst.name = src.name + "(Clone)";
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
            RefreshTree(dst);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var d = new GameObject(src.name) { _active = src._active };
            var t = d.transform;
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            if (parent != null) { t._parent = parent; parent.kids.Add(t); }
            map[src] = d;
            map[src.transform] = t;
            foreach (var c in src.comps)
            {
                if (c is Transform || c._dead) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                Attach(d, n);
                map[c] = n;
            }
            foreach (var k in src.transform.kids) CopyTree(k.go, t, map);
            return d;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var r)) return r;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                l.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                                && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
            return fieldCache[type] = l.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            // A null field stays null in the clone, whereas Unity's serializer gives a null field
            // of a [Serializable] class type a fresh instance.
            if (v == null) return null;
            if (v is Object) return map.TryGetValue(v, out var n) ? n : v;
            var t = v.GetType();
            if (v is Array a && a.Rank == 1)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) nl.Add(Remap(x, map));
                return nl;
            }
            if (t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly
                && !(v is Delegate) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var o = Activator.CreateInstance(t, true);
                CopyFields(v, o, map);
                return o;
            }
            // Anything else, such as a Dictionary or a multi-dimensional array in a public field,
            // is handed over as the same instance, so the original and the clone share it. Unity
            // does not serialize these, so in Unity the clone's field keeps what its own
            // initializer made.
            return v;
        }
    }
}
