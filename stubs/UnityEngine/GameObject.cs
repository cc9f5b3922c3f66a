// Stand-in for the Unity engine: GameObject (components, activation, messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool asset, ddol, dying, _active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.go = this;
            comps.Add(transform);
            Engine.objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (transform._parent == null || transform._parent.go.activeInHierarchy); } }
        internal GameObject Root { get { var t = transform; while (t._parent != null) t = t._parent; return t.go; } }
        internal bool Live { get { return !_dead && !dying && !Root.asset; } }

        public void SetActive(bool value)
        {
            if (_active == value || _dead) return;
            _active = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.Add(this, componentType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return comps.FirstOrDefault(c => !c._dead && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return comps.Where(c => !c._dead && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return comps.Where(c => !c._dead && type.IsInstanceOfType(c)).ToArray(); }

        internal void Collect<T>(Type type, bool inactive, List<T> into, bool first)
        {
            if (!inactive && !activeInHierarchy) return;
            foreach (var c in comps)
            {
                if (c._dead || !type.IsInstanceOfType(c)) continue;
                into.Add((T)(object)c);
                if (first) return;
            }
            foreach (var k in transform.kids)
            {
                if (first && into.Count > 0) return;
                k.go.Collect(type, inactive, into, first);
            }
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(typeof(T), includeInactive, l, false);
            return l.ToArray();
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            Collect(type, includeInactive, l, false);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            Collect(type, includeInactive, l, true);
            return l.FirstOrDefault();
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (var t = transform; t != null; t = t._parent)
                if (includeInactive || t.go.activeInHierarchy) l.AddRange(t.go.GetComponents<T>());
            return l.ToArray();
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool got = false;
            foreach (var g in Engine.Tree(this)) got |= Engine.Send(g, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool got = false;
            for (var t = transform; t != null; t = t._parent) got |= Engine.Send(t.go, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
        }

        // Path lookup as Unity does: "a/b/c" matches an active object named c under b under a; "/a/b" starts at a root.
        public static GameObject Find(string name)
        {
            var segs = name.Split('/');
            bool rooted = segs[0].Length == 0;
            segs = segs.Where(s => s.Length > 0).ToArray();
            foreach (var g in Engine.objects.ToArray())
            {
                if (!g.Live || !g.activeInHierarchy) continue;
                var t = g.transform;
                int i = segs.Length - 1;
                for (; i >= 0 && t != null && t.go.name == segs[i]; i--) t = t._parent;
                if (i < 0 && (!rooted || t == null)) return g;
            }
            return null;
        }
    }
}
