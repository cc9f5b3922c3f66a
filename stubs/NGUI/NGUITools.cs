// Stand-in for NGUI's helpers: NGUITools, EventDelegate and BetterList.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NGUITools
{
    // Clones the prefab under parent with the prefab's name and local position, rotation and scale.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = Object.Instantiate(prefab) as GameObject;
        go.name = prefab.name;
        if (parent != null)
        {
            Transform t = go.transform, p = prefab.transform;
            t.parent = parent.transform;
            t.localPosition = p.localPosition;
            t.localRotation = p.localRotation;
            t.localScale = p.localScale;
        }
        return go;
    }

    // Detaches the object at once (so grids and child lists no longer see it), then destroys it.
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        var t = obj as Transform;
        if (t != null) obj = t.gameObject;
        var go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static T AddMissingComponent<T>(GameObject go) where T : Component
    {
        var comp = go.GetComponent<T>();
        return comp != null ? comp : go.AddComponent<T>();
    }

    // NGUI refreshes cached panels and anchors here; this stand-in looks them up each time.
    public static void MarkParentAsChanged(GameObject go) { }

    public static void NormalizeWidgetDepths()
    {
        NormalizeWidgetDepths(Object.FindObjectsOfType<UIWidget>());
    }

    // Renumbers the depths start, start + 1, ... keeping their order (ties in list order).
    public static void NormalizeWidgetDepths(UIWidget[] list, int start = 0)
    {
        foreach (var w in list.OrderBy(x => x.depth)) w.depth = start++;
    }

    // Puts the widgets under go above all the others.
    public static void BringForward(GameObject go)
    {
        foreach (var w in go.GetComponentsInChildren<UIWidget>(true)) w.depth += 1000;
        NormalizeWidgetDepths();
    }
}

[System.Serializable]
public class EventDelegate
{
    public delegate void Callback();
    public bool oneShot;
    [System.Serializable] public class Parameter { public Object obj; }
    public Parameter[] parameters;
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    Callback mCallback;

    EventDelegate() { }
    public EventDelegate(Callback call) { mCallback = call; }

    // Calls the target's parameterless method of that name (public or not); skipped once the target is destroyed.
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    public bool Execute()
    {
        if (mMethodName != null)
        {
            if (mTarget == null) return false;
            if (parameters != null && parameters.Length > 0)
            {
                mTarget.GetType().GetMethod(mMethodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(mTarget, System.Array.ConvertAll(parameters, p => (object)p.obj));
                return true;
            }
            if (mCallback == null)
                mCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), mTarget, mMethodName);
        }
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    // An equal callback is not added twice.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
    {
        foreach (var d in list)
            if (d != null && d.mMethodName == null && d.mCallback == callback) return d;
        var ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        list.Add(ev);
    }

    // Runs each delegate; one-shot ones are removed after running. Delegates may change the list.
    public static void Execute(List<EventDelegate> list)
    {
        for (int i = 0; i < list.Count; )
        {
            var del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot)
                {
                    list.RemoveAt(i);
                    continue;
                }
            }
            ++i;
        }
    }
}

public class BetterList<T>
{
    public T[] buffer;
    public int size;

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length) System.Array.Resize(ref buffer, size == 0 ? 32 : size * 2);
        buffer[size++] = item;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < size; ++i) yield return buffer[i];
    }
}
