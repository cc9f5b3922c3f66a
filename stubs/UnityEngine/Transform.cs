// Stand-in for the Unity engine: Transform (hierarchy and local values).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> kids = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        // Assigning parent keeps the local values.
        public Transform parent
        {
            get { return _parent; }
            // Unity's parent setter keeps the world position and changes the local values instead.
            set
            {
                if (value == _parent || _dead || (value != null && (value._dead || value.IsChildOf(this)))) return;
                _parent?.kids.Remove(this);
                _parent = value;
                value?.kids.Add(this);
                Engine.RefreshTree(go);
            }
        }
        public int childCount { get { return kids.Count; } }
        public Transform GetChild(int index) { return kids[index]; }
        public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }
        bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t._parent) if (t == p) return true;
            return false;
        }
    }
}
