// Stand-in for the NGUI toolkit: NGUITools and NGUIMath helpers the game calls.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    // Activating an object whose children are all inactive activates the children too (so a tree switched
    // off piece by piece comes back whole); deactivating switches off only the object itself.
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null) return;
        if (!state) { go.SetActive(false); return; }
        go.SetActive(true);
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < t.childCount; i++)
            SetActive(t.GetChild(i).gameObject, true);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // The camera drawing the given layer: the nearest one above 'trans' in the hierarchy, else any camera.
    public static Camera FindCameraForLayer(int layer, Transform trans)
    {
        int mask = 1 << layer;
        for (Transform t = trans; t != null; t = t.parent)
        {
            Camera cam = t.GetComponent<Camera>();
            if (cam != null && (cam.cullingMask & mask) != 0) return cam;
        }
        foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            if ((cam.cullingMask & mask) != 0) return cam;
        return null;
    }
}

public static class NGUIMath
{
    // Bounds of every active widget under 'child', in the local space of 'root'.
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        Matrix4x4 toRoot = root.worldToLocalMatrix;
        return Collect(child, p => toRoot.MultiplyPoint3x4(p));
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return Collect(trans, p => p);
    }

    static Bounds Collect(Transform under, System.Func<Vector3, Vector3> map)
    {
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in under.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled || !w.gameObject.activeInHierarchy) continue;
            foreach (Vector3 corner in w.WorldCorners())
            {
                Vector3 p = map(corner);
                if (!any) { min = max = p; any = true; }
                else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            }
        }
        if (!any) return new Bounds(map(under.position), Vector3.zero);
        Bounds b = new Bounds((min + max) * 0.5f, max - min);
        return b;
    }
}
