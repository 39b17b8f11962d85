/*
 * Base behaviour for pickups that pop out with a random velocity, fall under gravity and bounce on
 * the ground plane for their depth on each fixed update. When a ground hit leaves the speed below
 * a threshold, the drop plays its pickup effect and hands the local wizard to the subclass's
 * pickup handler. It then destroys itself. Subclasses only supply what being picked up does.
 */
using System;
using UnityEngine;

public abstract class BaseDropItem : PauseableUpdateBehaviour
{
    [SerializeField]
    private Vector3 _flyForce = Vector3.zero;

    [SerializeField]
    private Vector2 _yRange = Vector2.zero;

    [SerializeField]
    private float _gravity = -15.0f;

    [SerializeField]
    private float _bounceFriction = 0.65f;

    [SerializeField]
    private float _stopSpeed = 0.5f;

    [SerializeField]
    private BaseQuickEffect _pickupEffect;

    private Vector3 velocity = Vector3.zero;

    protected override void Awake()
    {
        base.Awake();
        networkView.group = 3;

        transform.position = (Vector3)(WorldPosition)transform.position;

        velocity.x = UnityEngine.Random.Range(-_flyForce.x, _flyForce.x);
        // Vertical launch speed is a random factor from _yRange times _flyForce.y; for example, a
        // range of (1, 2) with a force of 5 gives 5 to 10.
        velocity.y = UnityEngine.Random.Range(_yRange.x, _yRange.y) * _flyForce.y;
        velocity.z = UnityEngine.Random.Range(-_flyForce.z, _flyForce.z);
    }

    private void DoPickup(IEntity entity)
    {
        Services.Factory.CreateQuickEffect(_pickupEffect, transform.position, 1.0f, null);
        WasPickedUp(entity);
        Destroy(gameObject);
    }

    private bool UpdateBounce()
    {
        Vector3 newPosition = transform.position;
        newPosition += velocity * Time.deltaTime;

        float groundPlane = WorldPosition.GetGroundPlaneForDepth(newPosition.z);

        if (newPosition.y <= groundPlane)
        {
            newPosition.y = groundPlane;
            // Each ground hit scales the whole velocity by the friction and reverses its vertical
            // part; for example, speed 4 becomes 2.6 and then 1.69 at friction 0.65.
            velocity *= _bounceFriction;
            velocity.y = -velocity.y;

            // The drop settles once a ground-hit speed falls under _stopSpeed; in that frame, the
            // new position is not written back.
            if (velocity.magnitude < _stopSpeed)
            {
                return true;
            }
        }
        else
        {
            velocity.y = velocity.y + _gravity * Time.deltaTime;
        }

        transform.position = newPosition;

        return false;
    }

    protected abstract void WasPickedUp(IEntity entity);

    protected override void DoFixedUpdate()
    {
        if (UpdateBounce())
        {
            IWizard wizard = Services.GetLocalWizard();
            DoPickup(wizard);
        }
    }
}
