/*
 * One bone of a ragdoll that switches between its animated pose and physics simulation. Initialize
 * records the original parents and local poses of the limb and of its listed children. It then
 * adds a Rigidbody, a sphere collider and, for non-root limbs, a hinge, and leaves the limb
 * deactivated. ActivatePhysics moves the limb under the ragdoll's active parent and the children
 * under the limb, making the body dynamic in the XY plane. DeactivatePhysics restores the recorded
 * parents and poses. Pausing freezes a simulated body and restores its velocities on resume, and
 * collisions are reported to the owning Ragdoll.
 */
using System.Diagnostics;
using UnityEngine;

public class Limb : PauseableBehaviour
{
    Ragdoll ragdoll;
    RagdollLimbData limbData;
    Limb limbParent;
    
    Transform originalParent;
    SphereCollider sphereCollider;
    HingeJoint hinge;

    Transform[] children;
    Transform[] originalChildParents;
    Vector3[] originalChildLocalPos;
    Quaternion[] originalChildLocalRot;

    bool activated;
    Vector3 originalLocalPos;
    Quaternion originalLocalRot;

    public string Name { get { return this.name; } }
    public SphereCollider SphereCollider { get { return sphereCollider; } }

    public bool CanBeGrabbed
    {
        get { return limbData.CanBeGrabbed; }
    }

    Vector3 pauseSaveVelocity = new Vector3();
    Vector3 pauseSaveAngVelocity = new Vector3();

    /// <summary>
    /// Only simulated limbs are frozen. Velocities saved on pause are written back on resume, so
    /// motion continues where it stopped.
    /// </summary>
    protected override void OnPauseChange(bool pause)
    {
        if (activated)
        {
            if (pause)
            {
                pauseSaveVelocity = rigidbody.velocity;
                pauseSaveAngVelocity = rigidbody.angularVelocity;
                rigidbody.isKinematic = true;
                rigidbody.useGravity = false;
            }
            else
            {
                rigidbody.isKinematic = false;
                rigidbody.useGravity = true;
                rigidbody.velocity = pauseSaveVelocity;
                rigidbody.angularVelocity = pauseSaveAngVelocity;
            }
        }
    }

    public void Initialize(Ragdoll ragdoll, Limb limbParent,
        RagdollData mainRagdollData, RagdollLimbData data, UnityLayer colliderLayer, Transform[] children)
    {
        this.ragdoll = ragdoll;
        this.limbData = data;
        this.limbParent = limbParent;
        this.children = children;

        originalParent = transform.parent;
        originalLocalPos = transform.localPosition;
        originalLocalRot = transform.localRotation;

        // These arrays are indexed in step with children, so DeactivatePhysics restores child i
        // from slot i. The children array must keep its order after this call.
        originalChildParents = new Transform[children.Length];
        originalChildLocalPos = new Vector3[children.Length];
        originalChildLocalRot = new Quaternion[children.Length];
        for (int i = 0; i < originalChildParents.Length; i++)
        {
            originalChildParents[i] = children[i].parent;
            originalChildLocalPos[i] = children[i].localPosition;
            originalChildLocalRot[i] = children[i].localRotation;
        }

        // Later code reads rigidbody and assumes this component exists.
        gameObject.AddComponent<Rigidbody>();
        rigidbody.mass = limbData.Mass;
        rigidbody.drag = mainRagdollData.Drag;
        rigidbody.angularDrag = mainRagdollData.AngularDrag;
        gameObject.layer = (int)colliderLayer;

        // Hinge axis, anchor and collider center are local-space values, so offsets from the limb
        // data are rotated by the inverse of the current world rotation.
        Quaternion invRot = Quaternion.Inverse(transform.rotation);

        // A limb without a parent gets no hinge and moves unconstrained by other limbs.
        if (limbParent != null)
        {
            hinge = gameObject.AddComponent<HingeJoint>();
            hinge.axis = invRot * Vector3.back;
            hinge.anchor = invRot * limbData.HingeOffset;
            hinge.useLimits = limbData.UseLimits;
            hinge.limits = limbData.Limits;
            hinge.useSpring = limbData.UseSpring;
            hinge.spring = limbData.Spring;
        }

        sphereCollider = gameObject.AddComponent<SphereCollider>();
        sphereCollider.center = invRot * limbData.ColliderOffset;
        sphereCollider.radius = limbData.Radius;

        // The limb starts kinematic, without gravity, under its original parent.
        DeactivatePhysics();
    }

    public void ActivatePhysics()
    {
        // The children are moved under this limb so they follow its simulated motion instead of
        // the animated hierarchy.
        transform.parent = ragdoll.ActiveLimbParent;

        foreach (var child in children)
        {
            child.parent = transform;
        }

        rigidbody.isKinematic = false;
        rigidbody.useGravity = true;
        // Freezing X and Y rotation and Z position keeps the limb in the XY plane, turning only
        // about Z, the same axis the hinge uses.
        rigidbody.constraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezePositionZ;

        // The joint is connected to the parent limb's body only while simulating.
        if (hinge != null)
            hinge.connectedBody = limbParent.rigidbody;

        activated = true;
    }

    public void DeactivatePhysics()
    {
        if (hinge != null)
            hinge.connectedBody = null;

        rigidbody.isKinematic = true;
        rigidbody.useGravity = false;
        rigidbody.constraints = RigidbodyConstraints.None;

        // Each child gets its original parent back first, and then its recorded local rotation and
        // position, which are relative to that parent.
        for (int i = 0; i < children.Length; i++)
        {
            children[i].parent = originalChildParents[i];
            children[i].localRotation = originalChildLocalRot[i];
            children[i].localPosition = originalChildLocalPos[i];
        }

        transform.parent = originalParent;
        transform.localPosition = originalLocalPos;
        transform.localRotation = originalLocalRot;

        activated = false;
    }

    /// <summary>
    /// Only limbs flagged to collide with ground report trigger overlaps. OnTriggerStay repeats the
    /// report every physics step while the overlap lasts.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (limbData.CollidesWithGround)
        {
            ragdoll.LimbCollision(other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (limbData.CollidesWithGround)
        {
            ragdoll.LimbCollision(other);
        }
    }

    /// <summary>
    /// Every non-trigger collision is reported as a wall hit; the other collider isn't inspected.
    /// </summary>
    void OnCollisionEnter()
    {
        ragdoll.CollidedWithWall();
    }

    /// <summary>
    /// With Conditional, calls to this method are compiled only when UNITY_EDITOR is defined. It
    /// removes the added components and this script, but not the GameObject.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void Destroy()
    {
        Destroy(hinge);
        Destroy(sphereCollider);
        Destroy(rigidbody);
        Destroy(this);
    }
}
