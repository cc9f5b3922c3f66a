// Stand-in for NGUI's widgets: UIRect and its anchors, UIWidget, UILabel, UISprite, UITexture, UIPanel,
// UIRoot, UIProgressBar, UIScrollView and UISpriteAnimation. Nothing is drawn; sizes, colours, depths,
// texts and sprite names are kept, and anchors lay the widgets out every frame.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            Set(relative, absolute);
        }

        // The target's sides relative to relativeTo; null when the target has no rect.
        public Vector3[] GetSides(Transform relativeTo)
        {
            var rect = target != null ? target.GetComponent<UIRect>() : null;
            return rect != null ? rect.GetSides(relativeTo) : null;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    [SerializeField] float mAlpha = 1f;
    bool mUpdating;

    public virtual float alpha { get { return mAlpha; } set { mAlpha = value; } }

    // Left, top, right and bottom midpoints, in the space of relativeTo.
    public abstract Vector3[] GetSides(Transform relativeTo);

    public bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    protected virtual void Update()
    {
        UpdateAnchors();
    }

    // Targets are laid out first; anchor rects are looked up each time, so nothing needs a reset.
    public void UpdateAnchors()
    {
        if (mUpdating || !isAnchored) return;
        mUpdating = true;
        foreach (var a in new[] { leftAnchor, rightAnchor, bottomAnchor, topAnchor })
        {
            var r = a.target != null ? a.target.GetComponent<UIRect>() : null;
            if (r != null) r.UpdateAnchors();
        }
        OnAnchor();
        mUpdating = false;
    }

    public void ResetAndUpdateAnchors()
    {
        UpdateAnchors();
    }

    protected virtual void OnAnchor() { }

    protected Vector3[] Sides(float x0, float y0, float x1, float y1, Transform relativeTo)
    {
        float cx = (x0 + x1) * 0.5f, cy = (y0 + y1) * 0.5f;
        var s = new[] { new Vector3(x0, cy, 0f), new Vector3(cx, y1, 0f), new Vector3(x1, cy, 0f), new Vector3(cx, y0, 0f) };
        if (relativeTo != transform)
            for (int i = 0; i < 4; i++) s[i] = ToLocal(relativeTo, ToWorld(transform, s[i]));
        return s;
    }

    // Point conversions through localPosition and localScale up the hierarchy (rotation is ignored).
    protected static Vector3 ToWorld(Transform t, Vector3 p)
    {
        for (; t != null; t = t.parent)
        {
            var s = t.localScale;
            p = new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + t.localPosition;
        }
        return p;
    }

    protected static Vector3 ToLocal(Transform t, Vector3 p)
    {
        if (t == null) return p;
        p = ToLocal(t.parent, p) - t.localPosition;
        var s = t.localScale;
        return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
    }
}

// The pivot is always the centre.
public class UIWidget : UIRect
{
    public int width = 100;
    public int height = 100;
    public int depth;
    public Color color = Color.white;

    public override float alpha
    {
        get { return color.a; }
        set { var c = color; c.a = value; color = c; }
    }

    public Vector2 localSize { get { return new Vector2(width, height); } }

    public override Vector3[] GetSides(Transform relativeTo)
    {
        return Sides(-width * 0.5f, -height * 0.5f, width * 0.5f, height * 0.5f, relativeTo);
    }

    protected override void OnAnchor()
    {
        var parent = transform.parent;
        var pos = transform.localPosition;
        float lt = Side(leftAnchor, parent, true, pos.x - width * 0.5f);
        float rt = Side(rightAnchor, parent, true, pos.x + width * 0.5f);
        float bt = Side(bottomAnchor, parent, false, pos.y - height * 0.5f);
        float tt = Side(topAnchor, parent, false, pos.y + height * 0.5f);
        transform.localPosition = new Vector3(Mathf.Round((lt + rt) * 0.5f), Mathf.Round((bt + tt) * 0.5f), pos.z);
        width = Mathf.Max(2, Mathf.FloorToInt(rt - lt + 0.5f));
        height = Mathf.Max(2, Mathf.FloorToInt(tt - bt + 0.5f));
    }

    // An anchor on a rect lerps between its sides; on a plain transform it uses the transform's position.
    static float Side(AnchorPoint a, Transform parent, bool horizontal, float unanchored)
    {
        if (a.target == null) return unanchored;
        var s = a.GetSides(parent);
        if (s == null)
        {
            var p = ToLocal(parent, ToWorld(a.target, Vector3.zero));
            return (horizontal ? p.x : p.y) + a.absolute;
        }
        float from = horizontal ? s[0].x : s[3].y, to = horizontal ? s[2].x : s[1].y;
        return from + (to - from) * a.relative + a.absolute;
    }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName = "";
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }

    // There are no atlases, so sprites have no pixel size of their own.
    public void MakePixelPerfect() { }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;

    public void MakePixelPerfect()
    {
        if (mainTexture == null) return;
        width = mainTexture.width;
        height = mainTexture.height;
    }
}

// Without clipping a panel covers the screen: the enclosing UIRoot's size, centred on the panel.
public class UIPanel : UIRect
{
    public int depth;

    public override Vector3[] GetSides(Transform relativeTo)
    {
        var root = GetComponentInParent<UIRoot>();
        float w = root != null ? root.manualWidth : 1280f, h = root != null ? root.manualHeight : 720f;
        return Sides(-w * 0.5f, -h * 0.5f, w * 0.5f, h * 0.5f, relativeTo);
    }
}

public class UIRoot : MonoBehaviour
{
    public int manualWidth = 1280;
    public int manualHeight = 720;
}

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] float mValue = 1f;
    public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIScrollView : MonoBehaviour
{
    // Nothing scrolls here.
    public void SetDragAmount(float x, float y, bool updateScrollbars) { }
}

// Frames come from the sprite's atlas in NGUI; there are no atlases here, so while the animation is
// enabled the sprite shows the prefix itself.
[RequireComponent(typeof(UISprite))]
public class UISpriteAnimation : MonoBehaviour
{
    public int framesPerSecond = 30;
    [SerializeField] string mPrefix = "";

    public string namePrefix { get { return mPrefix; } set { mPrefix = value ?? ""; Show(); } }

    void OnEnable()
    {
        Show();
    }

    void Show()
    {
        if (enabled && mPrefix != "") GetComponent<UISprite>().spriteName = mPrefix;
    }
}
