using UnityEngine;

/// <summary>
/// Represents a ragdoll that falls to the ground when it is clicked, with one of its limbs being dragged.
/// When this component is disabled it will return itself to the state it was in before it was enabled.
/// </summary>
public class Ragdoll : MonoBehaviour
{
    private class GrabPoint : IRagdollGrabPoint
    {
        private RagdollGrabPointData data;
        private Ragdoll ragdoll;
        private HingeJoint hinge;
        private Rigidbody rigidbody;
        private float startHeight;
        private Vector2 targetPosition;
        private float z;
        private bool rigidbodyBeenOverStart;
        private bool targetBeenOverStart;


        public GrabPoint(RagdollGrabPointData data, Transform parent, Ragdoll ragdoll)
        {
            this.data = data;
            this.ragdoll = ragdoll;

            this.rigidbody = BaseUtility.CreateComponent<Rigidbody>("Ragdoll grab point");
            this.rigidbody.isKinematic = true;
            this.rigidbody.transform.parent = parent;
            this.rigidbody.gameObject.layer = (int)UnityLayer.RagdollGrabPoint;
        }


        public bool BeenOverStartPosition
        {
            get
            {
                return this.targetBeenOverStart && this.rigidbodyBeenOverStart;
            }
        }

        public bool Holding
        {
            get
            {
                return this.hinge != null;
            }
        }

        public WorldPosition Position
        {
            get
            {
                return this.targetPosition;
            }

            set
            {
                if (this.BeenOverStartPosition)
                    this.targetPosition = value;
                else
                {
                    if (value.Y >= this.startHeight)
                    {
                        this.targetBeenOverStart = true;
                        this.targetPosition = value;
                    }

                    this.targetPosition.x = value.X;
                }
            }
        }


        public void Grab(Vector2 target, float heightFromFeet, Limb grabbedLimb)
        {
            this.z = grabbedLimb.transform.position.z;

            // Send the grab point to the centre of the grabbed limb
            {
                Vector3 position = grabbedLimb.transform.TransformPoint(grabbedLimb.SphereCollider.center);
                position.z = z;
                rigidbody.transform.position = position;
            }

            target.y += ragdoll._data.MinimumGrabHeight - heightFromFeet;
            this.startHeight = target.y;
            this.targetPosition = target;
            this.targetBeenOverStart = false;
            this.rigidbodyBeenOverStart = false;

            this.hinge = grabbedLimb.gameObject.AddComponent<HingeJoint>();

            // Bring the axis into the limb's space, Quaternion.Inverse(limb.rotation) * Vector3.back does this
            this.hinge.axis = Quaternion.Inverse(grabbedLimb.transform.rotation) * Vector3.back;
            this.hinge.anchor = grabbedLimb.SphereCollider.center;

            this.hinge.limits = this.data.Limits;
            this.hinge.spring = this.data.Spring;

            this.hinge.connectedBody = this.rigidbody;
        }

        public void Move()
        {
            Vector2 direction = this.targetPosition - (Vector2)this.rigidbody.position;
            float length = direction.magnitude;

            if (length <= this.ragdoll._data.MoveSpeed * Time.deltaTime)
                this.rigidbody.MovePosition(new Vector3(this.targetPosition.x, this.targetPosition.y, this.z));
            else
            {
                direction /= length;
                Vector2 newPos = (Vector2)this.rigidbody.position + this.ragdoll._data.MoveSpeed * Time.deltaTime * direction;
                this.rigidbody.MovePosition(new Vector3(newPos.x, newPos.y, this.z));
            }

            if (this.rigidbody.position.y >= this.startHeight)
                this.rigidbodyBeenOverStart = true;
        }

        public void Drop()
        {
            if (this.hinge != null)
            {
                this.hinge.connectedBody = null;
                Destroy(this.hinge);
                this.hinge = null;
            }
        }
    }


    [SerializeField]
    private RagdollData _data;
    [SerializeField]
    private RagdollGrabPointData _grabPointData;
    [SerializeField]
    private SkinnedMeshRenderer _skinnedMeshRenderer;
    [SerializeField]
    private Transform _activeLimbParent;
    [SerializeField]
    private Transform _scaleRoot;
    [SerializeField]
    private BaseQuickEffect _landOnGroundEffect;


    private System.Collections.Generic.List<Limb> limbs;
    private int grabbableLimbCount;
    private GrabPoint grabPoint;
    private Transform grabbedLimb;
    private Transform[] validBoneTransforms;
    private Collider ground;
    private Transform oldRootParent;
    private Vector3 oldLocalPos;
    private Quaternion oldLocalRotation;


    /// <summary>
    /// Gets a value indicating whether this <see cref="Ragdoll"/> is enabled.
    /// </summary>
    public bool Activated { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="Ragdoll"/> has hit the ground yet.
    /// </summary>
    public bool HitGround { get; private set; }

    /// <summary>
    /// Gets an estimate of the ragdoll's position (in world space). The root bone is used in the estimation.
    /// </summary>
    public WorldPosition Position
    {
        get
        {
            return this.limbs[0].transform.position;
        }
    }

    /// <summary>
    /// Gets a raw position used for spawning visual effects. The root bone's position is used.
    /// </summary>
    public Vector3 RawPosition
    {
        get
        {
            return this.limbs[0].transform.position;
        }
    }

    /// <summary>
    /// Gets an estimate of the ragdoll's velocity (in meters per second). The root bone is used in the estimation
    /// </summary>
    public Vector2 Velocity
    {
        get
        {
            return this.limbs[0].rigidbody.velocity;
        }
    }

    /// <summary>
    /// Gets a parent <see cref="Transform"/> which can be used for <see cref="GameObject"/>s
    /// which should be parented to this <see cref="Ragdoll"/> when it's enabled.
    /// </summary>
    public Transform ActiveLimbParent
    {
        get
        {
            return this._activeLimbParent;
        }
    }

    public Transform ActiveLimbTransform
    {
        get
        {
            return this.grabbedLimb;
        }
    }


    /// <summary>
    /// Gets the bones in this ragdoll which are used for deformation.
    /// This call is cached and the same array is always returned.
    /// </summary>
    /// <remarks>
    /// This isn't calculated in <see cref="Awake"/> because the bone transforms change after Awake is called.
    /// </remarks>
    /// <returns>The bone transforms used for deformation.</returns>
    public Transform[] GetValidBoneTransforms()
    {
        if (this.validBoneTransforms == null)
            this.validBoneTransforms = this._data.GetBoneTransforms(this._skinnedMeshRenderer).ToArray();

        return this.validBoneTransforms;
    }

    private void Start()
    {
        this.grabPoint = new GrabPoint(this._grabPointData, this._activeLimbParent, this);
        this.CreateLimbs();
    }

    private void CreateLimbs()
    {
        this.limbs = this._data.CreateLimbs(this._skinnedMeshRenderer, this, UnityLayer.Ragdoll, out this.grabbableLimbCount);
        this.Activated = false;
    }

    /// <summary>
    /// Enables this <see cref="Ragdoll"/> making it fall to the ground while one of its limbs is held.
    /// </summary>
    /// <param name="clickRay">The ray of the click which triggered this <see cref="Ragdoll"/>, which has its current position and direction.</param>
    /// <param name="heightFromFeet">The height of the mouse position from the "feet" of the player.</param>
    /// <returns>The grab point after the ragdoll has been enabled, only the current position will be used.</returns>
    public IRagdollGrabPoint Enable(Ray clickRay, float heightFromFeet)
    {
        if (this.Activated)
            throw new System.InvalidOperationException("Can't enable a ragdoll twice.");

        this.Activated = true;
        this.HitGround = false;

        // Unparent and move so that the ragdoll can move around in the level
        {
            // Make sure the ragdoll doesn't readjust its position based on the cast's facing direction
            if (this._scaleRoot.localScale.x < 0)
            {
                Vector3 scale = this._scaleRoot.localScale;
                scale.x = -scale.x;
                this._scaleRoot.localScale = scale;
            }

            // Store the old parent state so it can be reverted later
            this.oldRootParent = this._activeLimbParent.parent;
            this.oldLocalPos = this._activeLimbParent.localPosition;
            this.oldLocalRotation = this._activeLimbParent.localRotation;

            // Unparent this
            this._activeLimbParent.parent = null;
        }

        // Enable physics, pick a random limb which will be grabbed
        int grabLimb = UnityEngine.Random.Range(0, this.grabbableLimbCount);
        int c = 0;
        Limb grabLimbComponent = null;
        foreach (Limb l in this.limbs)
        {
            l.ActivatePhysics();

            if (l.CanBeGrabbed)
            {
                if (grabLimb == c)
                    grabLimbComponent = l;

                c++;
            }
        }

        this.grabbedLimb = grabLimbComponent.transform;

        // Grab limb
        this.grabPoint.Grab(clickRay.origin, heightFromFeet, grabLimbComponent);

        // Create ground
        Vector3 feetPos = new Vector3(clickRay.origin.x, clickRay.origin.y - heightFromFeet, grabLimbComponent.transform.position.z);
        this.ground = (Collider)Instantiate(this._data.GroundPrefab, feetPos, Quaternion.identity);
        this.ground.transform.parent = this._activeLimbParent;

        return this.grabPoint;
    }

    /// <summary>
    /// Removes the ground and the grab, disables physics and returns the ragdoll to its previous parent.
    /// </summary>
    public void Disable()
    {
        if (this.Activated)
        {
            this.Activated = false;

            // Remove ground
            Destroy(this.ground.gameObject);

            // Remove grabbing hinge
            this.grabPoint.Drop();

            // Disable physics
            foreach (Limb l in this.limbs)
                l.DeactivatePhysics();

            // Re-parent
            this._activeLimbParent.parent = this.oldRootParent;
            this._activeLimbParent.localPosition = this.oldLocalPos;
            this._activeLimbParent.localRotation = this.oldLocalRotation;
        }
    }

    /// <summary>
    /// Called by <see cref="Limb"/>s when they collide with the ground.
    /// When the ground is first hit, the land on ground effect is fired.
    /// </summary>
    public void LimbCollision(Collider other)
    {
        if (other == this.ground)
        {
            if (this.grabPoint.BeenOverStartPosition || !this.grabPoint.Holding)
            {
                if (!this.HitGround && this._landOnGroundEffect != null)
                    Services.Factory.CreateQuickEffect(this._landOnGroundEffect, this.Position);

                this.HitGround = true;
            }
        }
    }

    /// <summary>
    /// Called by <see cref="Limb"/>s when they collide with the level walls. This causes the grabbed limb to be let go.
    /// </summary>
    public void CollidedWithWall()
    {
        this.grabPoint.Drop();
    }


    private void FixedUpdate()
    {
        if (this.Activated)
            this.grabPoint.Move();
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void RecreateLimbs()
    {
        if (!Application.isPlaying)
            return;
    }
}
