// Stand-in for NGUI's interaction scripts: UIButton, UIToggle, UIInput, UIGrid, UICamera,
// UIDragDropItem and UIDragDropContainer. There is no input handling: the host sends the events
// (OnClick, OnDragEnd) as UICamera would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    // Stands in for the collider that NGUI switches off: a disabled button gets no clicks.
    [SerializeField] bool mColliderEnabled = true;

    public bool isEnabled
    {
        get { return enabled && mColliderEnabled; }
        set { mColliderEnabled = value; }
    }

    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

public class UIToggle : MonoBehaviour
{
    static List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;
    public int group;
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mIsActive = true;
    bool mStarted;

    // Before Start only startsActive is set; Start then applies it and fires onChange.
    // In a group a toggle cannot be turned off directly: turning another one on does it.
    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value) Set(value);
        }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    void OnClick()
    {
        if (enabled) value = !value;
    }

    void Set(bool state)
    {
        if (!mStarted)
        {
            mIsActive = startsActive = state;
            return;
        }
        if (mIsActive == state) return;
        if (group != 0 && state)
            foreach (var t in list.ToArray())
                if (t != this && t.group == group) t.Set(false);
        mIsActive = state;
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = null; }
    }
}

public class UIInput : MonoBehaviour
{
    public UILabel label;
    [SerializeField] string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? "";
            if (label != null) label.text = mValue;
        }
    }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic, Horizontal }
    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public OnReposition onReposition;
    bool mReposition;

    // Lays the children out on the grid's next Update.
    public bool repositionNow
    {
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    void Start()
    {
        Reposition();
        enabled = false;
    }

    void Update()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    // Places the (active) children in sibling or (stably) sorted order, cellWidth by cellHeight apart,
    // from the grid's origin rightwards and downwards, maxPerLine to a line (0: one line); z is kept.
    public void Reposition()
    {
        mReposition = false;
        var children = new List<Transform>();
        foreach (Transform t in transform)
            if (!hideInactive || t.gameObject.activeSelf) children.Add(t);
        IEnumerable<Transform> order = children;
        if (sorting == Sorting.Alphabetic) order = children.OrderBy(t => t.name, System.StringComparer.Ordinal);
        else if (sorting == Sorting.Horizontal) order = children.OrderBy(t => t.localPosition.x);
        int x = 0, y = 0;
        foreach (var t in order.ToList())
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
        if (onReposition != null) onReposition();
    }
}

public class UICamera : MonoBehaviour
{
    public delegate void OnScreenResize();
    // Invoked by the host when it simulates a screen resize.
    public static OnScreenResize onScreenResize;
    // The object under the pointer; the host sets it before it sends OnDragEnd.
    public static GameObject hoveredObject;
}

public class UIDragDropItem : MonoBehaviour
{
    void OnDragEnd()
    {
        OnDragDropRelease(UICamera.hoveredObject);
    }

    // Dropped on (a child of) a UIDragDropContainer the item moves into it; elsewhere it stays where it
    // is (NGUI puts it back where the drag started). The grids it left and joined lay out again.
    protected virtual void OnDragDropRelease(GameObject surface)
    {
        var from = transform.parent;
        var container = surface != null ? surface.GetComponentInParent<UIDragDropContainer>() : null;
        if (container != null)
            transform.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
        foreach (var t in new[] { from, transform.parent })
        {
            var grid = t != null ? t.GetComponent<UIGrid>() : null;
            if (grid != null) grid.repositionNow = true;
        }
    }
}

// Marks where dragged items may be dropped.
public class UIDragDropContainer : MonoBehaviour
{
    public Transform reparentTarget;
}
