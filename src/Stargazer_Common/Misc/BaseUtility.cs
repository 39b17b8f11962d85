using UnityEngine;

/// <summary>
/// General helpers that Utility builds on: making named objects and small value helpers.
/// </summary>
public class BaseUtility
{
    protected BaseUtility() { }

    /// <summary>Creates a new GameObject with the name at the root of the scene and returns its transform.</summary>
    public static Transform CreateTransform(string name)
    {
        return CreateTransform(name, null);
    }

    /// <summary>Creates a new GameObject with the name under the parent (the root if null) and returns its transform.</summary>
    public static Transform CreateTransform(string name, Transform parent)
    {
        GameObject obj = new GameObject(name);
        Transform t = obj.transform;
        if (parent != null)
        {
            t.parent = parent;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }
        return t;
    }

    /// <summary>Creates a new GameObject with the name at the root of the scene carrying a new T.</summary>
    public static T CreateComponent<T>(string name) where T : Component
    {
        return CreateComponent<T>(name, null);
    }

    /// <summary>Creates a new GameObject with the name under the parent carrying a new T.</summary>
    public static T CreateComponent<T>(string name, Transform parent) where T : Component
    {
        return CreateTransform(name, parent).gameObject.AddComponent<T>();
    }

    /// <summary>The part of the rect that lies inside the bounds (empty at the nearest edge if none does).</summary>
    public static Rect Clamp(Rect rect, Rect bounds)
    {
        float xMin = Mathf.Clamp(rect.xMin, bounds.xMin, bounds.xMax);
        float xMax = Mathf.Clamp(rect.xMax, bounds.xMin, bounds.xMax);
        float yMin = Mathf.Clamp(rect.yMin, bounds.yMin, bounds.yMax);
        float yMax = Mathf.Clamp(rect.yMax, bounds.yMin, bounds.yMax);
        return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T temp = a;
        a = b;
        b = temp;
    }
}
