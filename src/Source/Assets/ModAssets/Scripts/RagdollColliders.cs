/*
 * Moves three colliders into a persistent container so they survive scene loads, then aligns them
 * with the level's horizontal bounds. The left and right colliders sit on the bounds' x edges and
 * the top one is centred between them. Only x positions and the top's width change; y and z keep
 * their values.
 */
using UnityEngine;

/// <summary>
/// A component that handles the creation of walls and ceiling around a level during combat.
/// </summary>
public class RagdollColliders : MonoBehaviour
{
    [SerializeField]
    private Collider _left;
    [SerializeField]
    private Collider _right;
    [SerializeField]
    private Collider _top;


    private Transform container;


    private void OnDestroy()
    {
        if (this.container != null)
            Destroy(this.container.gameObject);
    }

    private void Awake()
    {
        GameObject go = new GameObject("RagdollColliders");
        // The container outlives scene loads, so OnDestroy must destroy it explicitly.
        DontDestroyOnLoad(go);
        this.container = go.transform;

        this._left.transform.parent = this.container;
        this._right.transform.parent = this.container;
        this._top.transform.parent = this.container;
    }

    private void Start()
    {
        this.UpdateColliders();
    }


    /// <summary>
    /// Move and resize the colliders based on the <see cref="ILevelManager.LevelBounds"/> value.
    /// </summary>
    public void UpdateColliders()
    {
        Rect bounds = Services.LevelManager.LevelBounds;

        float min = bounds.xMin;
        float max = bounds.xMax;

        Vector3 pos;

        pos = _left.transform.position;
        pos.x = min;
        _left.transform.position = pos;

        pos = _right.transform.position;
        pos.x = max;
        _right.transform.position = pos;

        pos = _top.transform.position;
        pos.x = (max + min) * 0.5f;
        _top.transform.position = pos;
        // The top collider must be a BoxCollider or this cast throws. For bounds -10 to 10, its
        // centre x is 0 and its width is 24.
        BoxCollider box = (BoxCollider)_top;
        Vector3 size = box.size;
        size.x = (max - min) + 4;
        box.size = size;
    }
}
