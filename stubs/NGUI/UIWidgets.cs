// Stand-in for the NGUI toolkit: widgets (sprites, labels), fonts, atlases, panels and anchors; state only, nothing drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] private Color mColor = Color.white;
    [SerializeField] private Pivot mPivot = Pivot.Center;
    [SerializeField] private int mDepth;
    private UIPanel mPanel;

    public Color color { get { return mColor; } set { mColor = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Transform cachedTransform { get { return transform; } }

    // Size in local units before the transform's scale (sprites: 1x1, scaled by the transform).
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
            {
                mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
                if (mPanel != null) mPanel.AddWidget(this);
            }
            return mPanel;
        }
        set { mPanel = value; }
    }

    public virtual void MarkAsChanged() { }

    // The widget's rectangle in its own space, placed by its pivot.
    public void LocalRect(out Vector2 min, out Vector2 max)
    {
        Vector2 size = relativeSize;
        int col = (int)mPivot % 3, row = (int)mPivot / 3;
        min = new Vector2(-size.x * col * 0.5f, size.y * (row * 0.5f - 1f));
        max = min + size;
    }

    public Vector3[] WorldCorners()
    {
        Vector2 min, max;
        LocalRect(out min, out max);
        Transform t = transform;
        return new Vector3[] {
            t.TransformPoint(new Vector3(min.x, min.y, 0f)), t.TransformPoint(new Vector3(min.x, max.y, 0f)),
            t.TransformPoint(new Vector3(max.x, max.y, 0f)), t.TransformPoint(new Vector3(max.x, min.y, 0f)) };
    }

    protected virtual void OnEnable() { if (panel != null) panel.AddWidget(this); }
    protected virtual void OnDisable() { if (mPanel != null) mPanel.RemoveWidget(this); }
}

public class UIAtlas : MonoBehaviour
{
    public UIAtlas replacement;
}

public class UIFont : MonoBehaviour
{
    public UIFont replacement;
    // Every glyph advances half the font size; a line is one font size high.
    public const float GlyphWidth = 0.5f;
}

public class UISprite : UIWidget
{
    [SerializeField] private string mSpriteName;

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UISlicedSprite : UISprite { }

public class UILabel : UIWidget
{
    [SerializeField] private UIFont mFont;
    [SerializeField] private string mText = "";
    [SerializeField] private int mLineWidth;
    [SerializeField] private bool mMultiline = true;
    [SerializeField] private bool mEncoding = true;
    private string mProcessed;

    public UIFont font { get { return mFont; } set { mFont = value; mProcessed = null; } }

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; mProcessed = null; }
    }

    // The text as shown: wrapped to the line width.
    public string processedText
    {
        get { if (mProcessed == null) mProcessed = WrapText(mText, mEncoding, mMultiline); return mProcessed; }
    }

    public override void MarkAsChanged() { mProcessed = null; }

    // Size of the shown text in font units (width in glyph advances, height in lines).
    public override Vector2 relativeSize
    {
        get
        {
            string[] lines = processedText.Split('\n');
            float w = 0f;
            foreach (string l in lines) w = Mathf.Max(w, VisibleLength(l, mEncoding) * UIFont.GlyphWidth);
            return new Vector2(Mathf.Max(w, 0.5f), lines.Length);
        }
    }

    // Breaks the text into lines that fit lineWidth (pixels, i.e. font units times the scale), at spaces where
    // possible. Without multiLine only the first line is kept. Colour codes ([rrggbb], [-]) take no room.
    public string WrapText(string text, bool encoding, bool multiline)
    {
        if (text == null) return "";
        float scale = Mathf.Abs(transform.localScale.x);
        int perLine = (mLineWidth > 0 && scale > 0f) ? Mathf.Max(1, (int)(mLineWidth / (scale * UIFont.GlyphWidth))) : int.MaxValue;
        var outLines = new List<string>();
        foreach (string para in text.Split('\n'))
        {
            string rest = para;
            while (VisibleLength(rest, encoding) > perLine)
            {
                int cut = CutIndex(rest, perLine, encoding);
                int space = rest[cut] == ' ' ? cut : rest.LastIndexOf(' ', cut - 1, cut);
                int end = space > 0 ? space : cut;
                outLines.Add(rest.Substring(0, end));
                rest = rest.Substring(space > 0 ? space + 1 : cut);
            }
            outLines.Add(rest);
        }
        if (!multiline && outLines.Count > 1) return outLines[0];
        return string.Join("\n", outLines.ToArray());
    }

    static int CodeLength(string s, int i)
    {
        if (s[i] != '[') return 0;
        if (i + 2 < s.Length && s[i + 1] == '-' && s[i + 2] == ']') return 3;
        if (i + 7 < s.Length && s[i + 7] == ']')
        {
            for (int k = 1; k < 7; k++) if (!System.Uri.IsHexDigit(s[i + k])) return 0;
            return 8;
        }
        return 0;
    }

    static int VisibleLength(string s, bool encoding)
    {
        int n = 0;
        for (int i = 0; i < s.Length; i++)
        {
            int code = encoding ? CodeLength(s, i) : 0;
            if (code > 0) i += code - 1; else n++;
        }
        return n;
    }

    // Index in s after 'count' visible characters.
    static int CutIndex(string s, int count, bool encoding)
    {
        int n = 0, i = 0;
        for (; i < s.Length && n < count; i++)
        {
            int code = encoding ? CodeLength(s, i) : 0;
            if (code > 0) i += code - 1; else n++;
        }
        return i;
    }
}

public class UIPanel : MonoBehaviour
{
    // View rectangle in the panel's space (centre x, y, width, height); zero size = no clipping.
    public Vector4 clipRange;
    private readonly List<UIWidget> mWidgets = new List<UIWidget>();
    private bool mHomeSet;
    private Vector3 mHome;

    public void AddWidget(UIWidget w) { if (w != null && !mWidgets.Contains(w)) mWidgets.Add(w); }
    public void RemoveWidget(UIWidget w) { mWidgets.Remove(w); }

    // The panel's unscrolled local position (taken the first time scrolling asks for it).
    public Vector3 home
    {
        get { if (!mHomeSet) { mHome = transform.localPosition; mHomeSet = true; } return mHome; }
    }

    // Moves the panel's content while keeping the view in place, like a scroll.
    public void MoveBy(Vector3 delta)
    {
        if (!mHomeSet) { mHome = transform.localPosition; mHomeSet = true; }
        transform.localPosition += delta;
        clipRange.x -= delta.x;
        clipRange.y -= delta.y;
    }

    public bool IsVisible(Vector3 worldPos)
    {
        if (clipRange.z <= 0f || clipRange.w <= 0f) return true;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        return Mathf.Abs(p.x - clipRange.x) <= clipRange.z * 0.5f && Mathf.Abs(p.y - clipRange.y) <= clipRange.w * 0.5f;
    }
}

// Keeps its object at its side of the screen (a side, a corner or the centre) as the GUI camera above it sees it.
public class UIAnchor : MonoBehaviour
{
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

    public Side side = Side.Center;

    void Update()
    {
        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer, transform);
        if (cam == null) return;
        string name = side.ToString();
        float x = name.EndsWith("Left") ? 0f : name.EndsWith("Right") ? 1f : 0.5f;
        float y = name.StartsWith("Top") ? 1f : name.StartsWith("Bottom") ? 0f : 0.5f;
        transform.position = cam.ViewportToWorldPoint(new Vector3(x, y, cam.WorldToViewportPoint(transform.position).z));
    }
}
