// Stand-in for the NGUI toolkit: UICamera (finds the widget under a screen point and delivers NGUI's messages) and UIEventListener.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ClickNotification { None, Always, BasedOnDelta }

    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public GameObject pressed;
        public ClickNotification clickNotification = ClickNotification.Always;
    }

    // A press that moves further than this (pixels) is a drag, not a click, when clicks are "based on delta".
    public const float ClickThreshold = 10f;

    static readonly List<UICamera> mList = new List<UICamera>();
    static GameObject mSelected;

    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static Camera currentCamera;
    public static RaycastHit lastHit;
    public static GameObject hoveredObject;

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    void Awake() { mList.Add(this); }
    void OnDestroy() { mList.Remove(this); }

    // The object holding the keyboard focus; changing it sends OnSelect(false) to the old and OnSelect(true) to the new.
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            if (old != null) Notify(old, "OnSelect", false);
            if (value != null) Notify(value, "OnSelect", true);
        }
    }

    public static UICamera FindCameraForLayer(int layer)
    {
        foreach (UICamera uc in mList)
        {
            Camera cam = uc.cachedCamera;
            if (cam != null && (cam.cullingMask & (1 << layer)) != 0) return uc;
        }
        return null;
    }

    // True when a GUI widget that takes clicks is under the screen point (so the game leaves that touch alone).
    public static bool IsObjectAtPosition(Vector2 pos)
    {
        RaycastHit hit;
        Camera cam;
        return Raycast(pos, out hit, out cam) != null;
    }

    static void Notify(GameObject go, string msg, object arg)
    {
        if (go == null) return;
        if (arg == null) go.SendMessage(msg, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
    }

    static List<UICamera> Sorted()
    {
        var list = new List<UICamera>();
        foreach (UICamera uc in mList)
            if (uc != null && uc.enabled && uc.gameObject.activeInHierarchy && uc.cachedCamera != null) list.Add(uc);
        list.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
        return list;
    }

    // The topmost active object with a collider under the screen point: by physics ray from each GUI camera
    // (front camera first, nearest hit), or, when no collider is hit, by the screen rectangles of the widgets.
    static GameObject Raycast(Vector2 pos, out RaycastHit hit, out Camera camera)
    {
        hit = new RaycastHit();
        camera = null;
        foreach (UICamera uc in Sorted())
        {
            Camera cam = uc.cachedCamera;
            Ray ray = cam.ScreenPointToRay(new Vector3(pos.x, pos.y, 0f));
            float best = float.MaxValue;
            GameObject found = null;
            foreach (RaycastHit h in Physics.RaycastAll(ray, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask))
            {
                if (h.collider == null || h.distance >= best) continue;
                UIPanel panel = NGUITools.FindInParents<UIPanel>(h.collider.gameObject);
                if (panel != null && !panel.IsVisible(h.point)) continue;
                best = h.distance; hit = h; found = h.collider.gameObject;
            }
            if (found == null) found = WidgetAt(cam, pos, ref hit);
            if (found != null) { camera = cam; return found; }
        }
        return null;
    }

    static GameObject WidgetAt(Camera cam, Vector2 pos, ref RaycastHit hit)
    {
        UIWidget best = null;
        float bestZ = 0f;
        foreach (UIWidget w in Object.FindObjectsOfType<UIWidget>())
        {
            GameObject go = w.gameObject;
            Collider col = go.GetComponent<Collider>();
            if (col == null || !col.enabled || !w.enabled || !go.activeInHierarchy || (cam.cullingMask & (1 << go.layer)) == 0) continue;
            Vector3[] corners = w.WorldCorners();
            Vector3 min = cam.WorldToScreenPoint(corners[0]), max = min;
            foreach (Vector3 c in corners) { Vector3 s = cam.WorldToScreenPoint(c); min = Vector3.Min(min, s); max = Vector3.Max(max, s); }
            if (pos.x < min.x || pos.x > max.x || pos.y < min.y || pos.y > max.y || max.z < 0f) continue;
            UIPanel panel = NGUITools.FindInParents<UIPanel>(go);
            if (panel != null && !panel.IsVisible(w.transform.position)) continue;
            if (best == null || w.depth > best.depth || (w.depth == best.depth && min.z < bestZ)) { best = w; bestZ = min.z; }
        }
        if (best == null) return null;
        hit.point = best.transform.position;
        return best.gameObject;
    }

    static Vector2 ScreenPosOf(GameObject go, out Camera cam)
    {
        UICamera uc = FindCameraForLayer(go.layer);
        cam = uc != null ? uc.cachedCamera : NGUITools.FindCameraForLayer(go.layer, go.transform);
        if (cam == null) return Vector2.zero;
        Vector3 s = cam.WorldToScreenPoint(go.transform.position);
        return new Vector2(s.x, s.y);
    }

    static void Hover(GameObject go)
    {
        if (hoveredObject == go) return;
        if (hoveredObject != null) Notify(hoveredObject, "OnHover", false);
        hoveredObject = go;
        if (go != null) Notify(go, "OnHover", true);
    }

    static void Press(GameObject go, Vector2 pos, Camera cam, RaycastHit hit)
    {
        currentCamera = cam;
        lastHit = hit;
        currentTouch = new MouseOrTouch { pos = pos, pressed = go };
        Hover(go);
        Notify(go, "OnPress", true);
        selectedObject = go;
    }

    static void Release(GameObject over)
    {
        MouseOrTouch touch = currentTouch;
        GameObject pressed = touch.pressed;
        Notify(pressed, "OnPress", false);
        bool click = touch.clickNotification == ClickNotification.Always
            || (touch.clickNotification == ClickNotification.BasedOnDelta && touch.totalDelta.magnitude < ClickThreshold);
        if (over == pressed) { if (click) Notify(pressed, "OnClick", null); }
        else if (over != null) Notify(over, "OnDrop", pressed);
        touch.pressed = null;
    }

    // Stand-in entry: clicks the object as a finger would (OnHover, OnPress(true), OnSelect, OnPress(false), OnClick);
    // a hidden object cannot be touched.
    public static void Click(GameObject target)
    {
        if (target == null || !target.activeInHierarchy) return;
        Camera cam;
        Vector2 pos = ScreenPosOf(target, out cam);
        RaycastHit hit = new RaycastHit();
        hit.point = target.transform.position;
        Press(target, pos, cam, hit);
        Release(target);
    }

    static int sMouseFrame = -1;

    // The mouse as NGUI reads it, once a frame: the button going down presses (and selects) the widget under it,
    // moving while down drags the pressed one (OnDrag(delta)), going up releases: OnClick to the pressed widget
    // when still over it, else OnDrop(pressed) to the one under the mouse.
    void Update()
    {
        if (sMouseFrame == Time.frameCount) return;
        sMouseFrame = Time.frameCount;
        Vector2 pos = Input.mousePosition;
        RaycastHit hit;
        Camera cam;
        if (Input.GetMouseButtonDown(0))
        {
            GameObject go = Raycast(pos, out hit, out cam);
            if (go != null) Press(go, pos, cam, hit);
            else { currentTouch = new MouseOrTouch { pos = pos }; selectedObject = null; }
        }
        else if (Input.GetMouseButton(0) && currentTouch.pressed != null && (pos - currentTouch.pos).sqrMagnitude > 0f)
        {
            currentTouch.delta = pos - currentTouch.pos;
            currentTouch.totalDelta += currentTouch.delta;
            currentTouch.pos = pos;
            Notify(currentTouch.pressed, "OnDrag", currentTouch.delta);
            if (currentTouch.clickNotification == ClickNotification.BasedOnDelta && currentTouch.totalDelta.magnitude >= ClickThreshold)
                currentTouch.clickNotification = ClickNotification.None;
        }
        if (Input.GetMouseButtonUp(0) && currentTouch.pressed != null)
            Release(Raycast(pos, out hit, out cam));
    }

    // Stand-in entry: types into the focused UIInput ('\b' erases, '\n' submits).
    public static void Type(string chars)
    {
        UIInput input = mSelected != null ? mSelected.GetComponent<UIInput>() : null;
        if (input != null) input.Type(chars);
    }
}

// Passes the clicks its object receives on to a delegate.
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    void OnClick() { if (onClick != null) onClick(gameObject); }

    public static UIEventListener Add(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }
}
