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

        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }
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
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(typeof(T), includeInactive, l, true);
            return l.FirstOrDefault();
        }
        // Skips inactive objects unless includeInactive, as Unity does.
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t._parent)
                if (includeInactive || t.go.activeInHierarchy)
                {
                    var c = t.go.GetComponent(typeof(T));
                    if (c != null) return (T)(object)c;
                }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
