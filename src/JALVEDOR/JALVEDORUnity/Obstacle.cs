/*
 * At start, moves the object onto its WorldPosition-converted position, or onto the background
 * variant of it. It then shifts a box, sphere or capsule collider's center by the gap between the
 * converted position and the position just set; other collider types are left unchanged.
 */
using UnityEngine;

/// <summary>
/// Represets a object that players cannot enter.
/// </summary>
public class Obstacle : MonoBehaviour 
{

    // Is this in the background
    [SerializeField]
    private bool _isBackground = false;
	
    void Start()
    {
        if (_isBackground)
        {
            transform.position = ((WorldPosition)transform.position).ToBackground();
        }
        else
        {
            transform.position = (WorldPosition)transform.position;
        }

        if (collider is BoxCollider)
        {
            BoxCollider bc = (BoxCollider)collider;
            // The offset is added to the existing center, so any authored offset is kept.
            bc.center = (WorldPosition)transform.position - transform.position + bc.center;
        }
        else if (collider is SphereCollider)
        {
            SphereCollider sc = (SphereCollider)collider;
            sc.center = (WorldPosition)transform.position - transform.position + sc.center;
        }
        else if (collider is CapsuleCollider)
        {
            CapsuleCollider cc = (CapsuleCollider)collider;
            cc.center = (WorldPosition)transform.position - transform.position + cc.center;
        }
    }	
}
