/*
 * Exposes the inspector-assigned transforms under which a level's colliders, decorations and level
 * objects are grouped, as read-only properties.
 */
using UnityEngine;

public class LevelGround : MonoBehaviour
{
    [SerializeField]
    private Transform _colliderRoot;
    [SerializeField]
    private Transform _decorationRoot;
    [SerializeField]
    private Transform _levelObjectRoot;

    public Transform ColliderRoot
    {
        get
        {
            return _colliderRoot;
        }
    }

    public Transform DecorationRoot
    {
        get
        {
            return _decorationRoot;
        }
    }

    public Transform LevelObjectRoot
    {
        get
        {
            return _levelObjectRoot;
        }
    }
}
