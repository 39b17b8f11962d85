// Stand-in for the NGUI toolkit: checkboxes, text input, grids, tables, text lists, scrolled panels and button messages.
using System.Collections.Generic;
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    public bool startsChecked = true;
    // Option boxes under one parent form a group: checking one unchecks the others.
    public bool option;
    public bool optionCanBeNone;
    public float fadeDuration = 0.15f;
    public string functionName = "OnActivate";

    private bool mChecked = true;
    private bool mStarted;

    public bool isChecked
    {
        get { return mStarted ? mChecked : startsChecked; }
        set { if (!option || value || optionCanBeNone || !mStarted) Set(value); }
    }

    // Unchecks even a group option that may not be left empty.
    public void Uncheck() { Set(false); }

    void Start() { mChecked = startsChecked; mStarted = true; }
    void OnClick() { if (enabled) isChecked = !isChecked; }

    void Set(bool state)
    {
        if (!mStarted) { startsChecked = state; return; }
        if (mChecked == state) return;
        if (option && state)
        {
            Transform parent = transform.parent;
            if (parent != null)
                foreach (UICheckbox cb in parent.GetComponentsInChildren<UICheckbox>())
                    if (cb != this && cb.option) cb.Set(false);
        }
        mChecked = state;
        if (!string.IsNullOrEmpty(functionName)) SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
    }
}

public class UIInput : MonoBehaviour
{
    public UILabel label;
    public int maxChars;
    public GameObject eventReceiver;
    public string functionName = "OnSubmit";
    private string mText = "";
    private bool mSelected;

    public string text
    {
        get { return mText; }
        set { Init(); mText = value ?? ""; if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars); if (label != null) label.text = mText; }
    }

    public bool selected
    {
        get { return mSelected; }
        set { if (value) UICamera.selectedObject = gameObject; else if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null; }
    }

    // Takes the keyboard focus (opening the on-screen keyboard on devices).
    public void StartInput() { selected = true; }
    // Takes the focus back after a submit, so typing goes on.
    public void Reselect() { selected = true; }

    private string mDefaultText = "";
    private bool mInit;

    // The label's text before anything sets the field's text is its default: selecting the field clears it, leaving
    // it empty shows it again.
    void Init() { if (mInit || label == null) return; mInit = true; mDefaultText = label.text; if (mText.Length == 0) mText = label.text; }
    void Awake() { Init(); }
    void OnSelect(bool isSelected)
    {
        mSelected = isSelected;
        if (isSelected && mText == mDefaultText) text = "";
        else if (!isSelected && mText.Length == 0 && label != null) label.text = mDefaultText;
    }
    void OnDisable() { if (mSelected) selected = false; }

    // Typed characters: '\b' erases, '\n' or '\r' submits.
    public void Type(string chars)
    {
        foreach (char c in chars)
        {
            if (c == '\b') { if (mText.Length > 0) text = mText.Substring(0, mText.Length - 1); }
            else if (c == '\n' || c == '\r') Submit();
            else if (c >= ' ') text = mText + c;
        }
    }

    // Enter: gives up the focus and sends the submit message (Reselect takes the focus back).
    public void Submit()
    {
        selected = false;
        GameObject receiver = eventReceiver != null ? eventReceiver : gameObject;
        if (!string.IsNullOrEmpty(functionName)) receiver.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
    }

    void Update() { if (mSelected && !string.IsNullOrEmpty(Input.inputString)) Type(Input.inputString); }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow;
    public bool sorted;
    public bool hideInactive = true;

    void Start() { Reposition(); }
    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    // Places the active children in cells, row by row (or column by column), sorted by name if asked.
    public void Reposition()
    {
        List<Transform> list = Children(transform, hideInactive, sorted);
        int x = 0, y = 0;
        foreach (Transform t in list)
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
    }

    // The children a grid or table lays out: the active ones (or all), sorted by name if asked.
    internal static List<Transform> Children(Transform parent, bool hideInactive, bool sorted)
    {
        var list = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform t = parent.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }
}

public class UITable : MonoBehaviour
{
    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool sorted;
    public bool hideInactive = true;
    public bool repositionNow;

    void Start() { Reposition(); }
    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    // Stacks the active children by their widget bounds: left to right across 'columns' (0 = one column), rows downward.
    public void Reposition()
    {
        List<Transform> list = UIGrid.Children(transform, hideInactive, sorted);
        float x = 0f, y = 0f, rowHeight = 0f;
        int col = 0;
        foreach (Transform t in list)
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t);
            Vector3 scale = t.localScale;
            Vector3 min = Vector3.Scale(b.min, scale), max = Vector3.Scale(b.max, scale);
            t.localPosition = new Vector3(x + padding.x - min.x, y - padding.y - max.y, t.localPosition.z);
            x += (max.x - min.x) + padding.x * 2f;
            rowHeight = Mathf.Max(rowHeight, (max.y - min.y) + padding.y * 2f);
            if (columns <= 0 || ++col >= columns) { col = 0; x = 0f; y -= rowHeight; rowHeight = 0f; }
        }
    }
}

public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public int maxEntries = 50;
    private readonly List<string> mLines = new List<string>();

    public void Add(string text)
    {
        mLines.Add(text);
        while (maxEntries > 0 && mLines.Count > maxEntries) mLines.RemoveAt(0);
        UpdateLabel();
    }

    public void Clear() { mLines.Clear(); UpdateLabel(); }

    void UpdateLabel() { if (textLabel != null) textLabel.text = string.Join("\n", mLines.ToArray()); }
}

// Sits on a scrolled list's items (or the list) and scrolls its panel up and down when dragged.
public class UIDragPanelContents : MonoBehaviour
{
    public enum DragEffect { None, Momentum, MomentumAndSpring }

    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    [SerializeField] private UIPanel mPanel;
    private bool mPressed;

    public UIPanel panel
    {
        get { if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject); return mPanel; }
        set { mPanel = value; }
    }

    // How far the content is scrolled down from its start (panel units).
    float Offset { get { return panel.transform.localPosition.y - panel.home.y; } }

    // How far the content can be scrolled: its height beyond the view.
    float MaxOffset
    {
        get
        {
            UIPanel p = panel;
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(p.transform, p.transform);
            if (p.clipRange.w <= 0f) return 0f;
            float viewTop = p.clipRange.y + p.clipRange.w * 0.5f + Offset;
            return Mathf.Max(0f, viewTop - b.min.y - p.clipRange.w);
        }
    }

    public float PercentOffset
    {
        get { if (panel == null) return 0f; float max = MaxOffset; return max > 0f ? Offset / max : 0f; }
    }

    void ScrollTo(float offset)
    {
        UIPanel p = panel;
        if (p == null) return;
        Vector3 target = p.home + new Vector3(0f, offset, 0f);
        p.MoveBy(target - p.transform.localPosition);
    }

    public void ResetPosition() { ScrollTo(0f); }
    public void SendToBottom() { if (panel != null) ScrollTo(MaxOffset); }

    // Scrolls so the content sits at 'pos' from its start (the game passes minus an item's local position).
    public void SetRelativePosition(Vector3 pos)
    {
        if (panel == null) return;
        ScrollTo(pos.y);
        RestrictWithinBounds(true);
    }

    public void RestrictWithinBounds(bool instant)
    {
        if (panel == null) return;
        ScrollTo(Mathf.Clamp(Offset, 0f, MaxOffset));
    }

    public void OnPress(bool pressed)
    {
        mPressed = pressed && enabled;
        if (!pressed && dragEffect == DragEffect.MomentumAndSpring) RestrictWithinBounds(false);
    }

    void OnDrag(Vector2 delta)
    {
        if (!mPressed || panel == null) return;
        Transform t = panel.transform;
        float dy = delta.y;
        Camera cam = UICamera.currentCamera;
        if (cam != null && t.parent != null)
        {
            Vector2 pos = UICamera.currentTouch.pos;
            Vector3 a = t.parent.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f)));
            Vector3 b = t.parent.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(pos.x - delta.x, pos.y - delta.y, 0f)));
            dy = a.y - b.y;
        }
        panel.MoveBy(new Vector3(0f, dy, 0f));
        if (dragEffect == DragEffect.None) RestrictWithinBounds(true);
    }
}

// Sends a message (a GUI_ handler) to a target when the widget is clicked or pressed.
public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick, OnPress, OnRelease }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;

    void OnClick() { if (trigger == Trigger.OnClick) Send(); }
    void OnPress(bool isPressed) { if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)) Send(); }

    void Send()
    {
        if (!enabled || string.IsNullOrEmpty(functionName)) return;
        GameObject t = target != null ? target : gameObject;
        t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
