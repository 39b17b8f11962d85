/*
 * Runs an enemy by linking its sibling entity components (position, movement, health, status,
 * behavior, magic variables, equipment) to a graphics object cloned from a prefab, and by reacting
 * to the health component's events. Awake caches those components, clones the graphics and hooks
 * the killable callbacks for death, pain, knockdown, resurrection, nullify and the gib check.
 * Start then turns to face the closest wizard and applies the base equipment. Each FixedUpdate
 * copies the transform into the logic position, or the ragdoll position into the transform while
 * the ragdoll is active. After death it waits for a death call before turning off networking and
 * destroying the object. The IGrabbable members let a ray drag the enemy as a ragdoll, and the
 * enemy is restored once it is released and the ragdoll has hit the ground.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class EnemyBase : MonoBehaviour, ICaster, IEntity, IGrabbable
{
    [SerializeField]
    private BaseGraphics _baseGraphics = null;
    /// <summary>
    /// MoveTo stops movement instead of moving when the target is farther than this many units.
    /// </summary>
    [SerializeField]
    private float _targetDistance = 30.0f;
    [SerializeField]
    private bool _hasKnockdownLayer = false;
    /// <summary>
    /// Applied to child collider objects during knockdown; only used when _hasKnockdownLayer is
    /// set, since Awake records baseColliders only in that case.
    /// </summary>
    [SerializeField]
    private UnityLayer _knockdownLayer;

    /// <summary>
    /// Death power at or above this makes CheckWillGib choose a gib; it is also the lower end of
    /// the range used to scale the gib force.
    /// </summary>
    [SerializeField]
    private float _healthPercentForGib = 0.2f;
    /// <summary>
    /// Death power at which the gib force reaches full scale; with 0.2 and 3.0, a death power of
    /// 1.6 gives (1.6 - 0.2) / 2.8 = 0.5.
    /// </summary>
    [SerializeField]
    private float _healthPercentGibMax = 3.0f;
    /// <summary>
    /// The x part is mirrored by the graphics facing in CastPosition; y and z are added as they
    /// are.
    /// </summary>
    [SerializeField]
    private Vector3 _castingOffset = new Vector3(0.0f, 0.5f, 0.0f);
    [SerializeField]
    private EntitySubType _subType;

    [SerializeField]
    private bool _ignoreMagicCasting = false;

    [SerializeField]
    private EquipableItem[] _baseEquips = null;

    [SerializeField]
    private ItemIdEnemy _enemyItem = null;
    public ItemIdEnemy EnemyId { get { return this._enemyItem; } }


    private NetworkEntity networkEntity;
    /// <summary>
    /// Instance cloned from _baseGraphics in Awake; it is a separate object, so OnDestroy removes
    /// it explicitly.
    /// </summary>
    private BaseGraphics graphics;
    /// <summary>
    /// Graphics prefab to clone
    /// </summary>
    public BaseGraphics GraphicsPrefab { get { return this._baseGraphics; } }
    public BaseGraphics Graphics
    {
        get
        {
            return this.graphics;
        }
    }

    private Positionable positionable;
    private MoveableBase moveable;
    private KillableBase killable;
    private StatusableBase statusable;
    private BehaviorableBase behaviorable;
    private MagicVarsBase magicVars;
    private EquipableBase equipable;

    public bool IsDead { get { return this.isDead; } }
    public EntityType Type { get { return EntityType.Enemy; } }
    public EntitySubType SubType { get { return this._subType; } }

    public WorldPosition Position
    {
        get { return this.positionable.Position; }
        private set { this.positionable.Position = value; }
    }

    public bool UsingRagdoll
    {
        get { return this.ragdoll != null && this.ragdoll.Activated; }
    }

    public bool IsGrabbed
    {
        get { return this.ragdollGrabPoint != null; }
    }

    public bool IsPainOrKnockdown
    {
        get { return this.isPained || this.isKnockedDown; }
    }

    GameObject IEntity.GameObject
    {
        get
        {
            return this.gameObject;
        }
    }

    BaseEffectParams IEntity.EffectData
    {
        get
        {
            return this.graphics.EffectData;
        }
    }
    ILogicModifier IEntity.LogicModifier
    {
        // Falls back to the global default modifier when the object has no EquipableBase
        // component.
        get { return this.equipable != null ? this.equipable : (ILogicModifier)DefaultLogicModifier.Global; }
    }

    void IEntity.SetPosition(WorldPosition pos)
    {
        this.Position = pos;
    }
    bool IEntity.IsImmune(Elements element)
    {
        if (this.statusable != null)
            return this.statusable.IsImmune(element);

        return false;
    }
    bool IEntity.IsWeak(Elements element)
    {
        if (this.statusable != null)
            return this.statusable.IsWeak(element);

        return false;
    }

    float IEntity.CurrentHealth
    {
        get { return this.killable.Health; }
    }

    float IEntity.CurrentHealthPercent
    {
        get { return this.killable.HealthPercent; }
    }

    void IEntity.ScaleMaxHealth(float scale)
    {
        this.killable.ScaleMaxHealth(scale);
    }
    float IEntity.VariableForMagic(MagicVariables magic)
    {
        if (this.magicVars != null)
            return this.magicVars.VariableForMagic(magic);
        return 0.0f;
    }
    ICaster IEntity.Caster
    {
        get { return this; }
    }
    IGrabbable IEntity.Grabbable
    {
        get
        {
            // Can't grab in multiplayer, or if dead (when still ragdolling)
            if (Services.NetworkManager.NetworkInUse || this.IsDead)
                return null;

            return this;
        }
    }

    NetworkEntity IEntity.NetworkEntity
    {
        get
        {
            return this.networkEntity;
        }
    }
    /// <summary>
    /// True whenever there is no ragdoll or it is inactive, so a grabbed or flying enemy counts as
    /// off the ground.
    /// </summary>
    bool IEntity.IsOnGround
    {
        get
        {
            return this.ragdoll == null || !this.ragdoll.Activated;
        }
    }

    #region IGrabbable
    /// <summary>
    /// Fails when there is no ragdoll or it is already active. Otherwise it cancels behavior,
    /// clears pain and knockdown, stops and disables movement and hides the health bar, then hands
    /// the ragdoll the click ray and the ray's height above the enemy.
    /// </summary>
    bool IGrabbable.TryGrab(Ray clickRay)
    {
        if (this.ragdoll == null || this.ragdoll.Activated)
        {
            return false;
        }


        this.behaviorable.Cancel();

        this.isPained = this.isKnockedDown = false;
        this.moveable.IsMoving = false;
        this.moveable.enabled = false;

        this.graphics.StopAllAnimations();
        this.killable.ShowHealthBar(false);

        // RestoreFromRagdoll puts the enemy back at this height after the throw.
        this.grabPositionY = this.Position.Y;
        // Clears any facing flip set by MoveTo or DirectionChanged before the ragdoll takes over.
        this.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        // The flying timer restarts at each grab, so an enemy that is released in the air has the
        // full time before FixedUpdate kills it.
        this.flyingDeathTimer = this._flyingDeathTime;

        float offset = clickRay.origin.y - this.Position.Y;
        this.ragdollGrabPoint = this.ragdoll.Enable(clickRay, offset);

        return true;
    }
    /// <summary>
    /// Moves the grab point to the new ray origin; returns false once the ragdoll is no longer
    /// active, for example after OnDeath disables it.
    /// </summary>
    bool IGrabbable.UpdateGrab(Ray newRay)
    {
        this.ragdollGrabPoint.Position = newRay.origin;
        return this.ragdoll.Activated;
    }
    /// <summary>
    /// If the ragdoll has not landed yet, FixedUpdate restores the enemy later, once it hits the
    /// ground with no grab point.
    /// </summary>
    void IGrabbable.ReleaseGrab()
    {
        this.ragdollGrabPoint.Drop();
        this.ragdollGrabPoint = null;

        if (this.ragdoll.HitGround)
            this.RestoreFromRagdoll();
    }
    /// <summary>
    /// Unlike IEntity.IsOnGround, this reports whether the ragdoll has touched the ground.
    /// </summary>
    bool IGrabbable.IsOnGround
    {
        get { return this.ragdoll.HitGround; }
    }

    Vector2 IGrabbable.Velocity
    {
        get { return this.ragdoll.Velocity; }
    }
    WorldPosition IGrabbable.WorldPosition
    {
        get { return this.ragdoll.Position; }
    }
    Vector3 IGrabbable.RawPosition
    {
        get { return this.ragdoll.RawPosition; }
    }

    GameObject IGrabbable.EffectObject
    {
        get
        {
            return this.ragdoll.ActiveLimbTransform.gameObject;
        }
    }
    #endregion

    /// <summary>
    /// The three cast methods do nothing when _ignoreMagicCasting is set; otherwise each plays its
    /// cast animation on the graphics, if there are any.
    /// </summary>
    void ICaster.QuickCast(int mode)
    {
        if (this._ignoreMagicCasting)
            return;
        if (this.graphics != null)
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Quickcast, mode);
    }
    void ICaster.StartCast(int mode)
    {
        if (this._ignoreMagicCasting)
            return;
        if (this.graphics != null)
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Cast, mode);

        // Remembered so that StopCast plays the CastEnd animation for the same mode.
        this.lastCastMode = mode;
    }
    void ICaster.StopCast()
    {
        if (this._ignoreMagicCasting)
            return;
        if (this.graphics != null)
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.CastEnd, this.lastCastMode);
    }
    /// <summary>
    /// A positive direction faces right and zero or a negative one faces left.
    /// </summary>
    void ICaster.TurnTo(float direction)
    {
        this.DirectionChanged(direction > 0.0f);
    }
    Vector3 ICaster.CastPosition
    {
        get
        {
            // With an offset of (0.3, 0.5, 0) and graphics facing left (x scale -1), the result is
            // the position plus (-0.3, 0.5, 0).
            Vector3 returns = (Vector3)this.Position;
            returns.x += this._castingOffset.x * Mathf.Sign(this.graphics.transform.localScale.x);
            returns.y += this._castingOffset.y;
            returns.z += this._castingOffset.z;
            return returns;
        }
    }

    /// <summary>
    /// Only acts on the server or in single player.
    /// </summary>
    public void Stop()
    {
        if (Services.NetworkManager.IsServerOrSingle)
        {
            this.behaviorable.Cancel();
            this.moveable.IsMoving = false;

            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Idle);
        }
    }


    public void UpdateEquips()
    {

    }

    /// <summary>
    /// An active ragdoll or ForceGib counts as ragdoll use, and that forces a gib at any power.
    /// UnforceGib vetoes the gib unless the ragdoll is active, and the graphics must support the
    /// Gib death mode. With a threshold of 0.2, a power of 0.1 in normal mode does not gib unless a
    /// ragdoll is active. The killable component also calls this through OnCheckWillGib.
    /// </summary>
    private bool CheckWillGib(float deathPower, KillableBase.DeathInfo deathInfo)
    {
        bool usingRagdoll = (this.ragdoll != null && this.ragdoll.Activated) || deathInfo.gibMode == KillableBase.GibMode.ForceGib;

        bool shouldGib = deathPower >= this._healthPercentForGib || usingRagdoll;
        if (deathInfo.gibMode == KillableBase.GibMode.UnforceGib && !usingRagdoll)
            shouldGib = false;

        return shouldGib && this.graphics.HasDeathMode(BaseGraphics.DeathMode.Gib);
    }

    private void OnDeath(float deathPower, Vector3 gibDirScale, KillableBase.DeathInfo deathInfo)
    {
        int deathVariation = deathInfo.deathVariation;

        if (this.statusable.HasStatus(StatusConditions.Frozen))
        {
            // This frozen variation is passed to the gib kill below.
            deathVariation = 2;
        }

        this.Stop();
        this.statusable.StopAllStatuses();
        // Behavior death logic runs only on the server or in single player; the visual death runs
        // everywhere.
        if (Services.NetworkManager.IsServerOrSingle)
            this.behaviorable.Die();

        float normPower = deathPower;

        if (!this.CheckWillGib(deathPower, deathInfo))
        {
            this.graphics.Kill(deathInfo.deathVariation, BaseGraphics.DeathMode.Die);
        }
        else
        {
            // Maps the death power from the gib range onto 0 to 1 to scale the gib direction; an
            // empty or inverted range uses full force.
            float powerRange = this._healthPercentGibMax - this._healthPercentForGib;

            if (powerRange > 0.0f)
                normPower = Mathf.Clamp((normPower - this._healthPercentForGib)/powerRange, 0.0f, 1.0f);
            else
                normPower = 1.0f;

            this.graphics.Kill(deathVariation, BaseGraphics.DeathMode.Gib, gibDirScale * normPower);

            if (this.equipable != null)
                this.equipable.SendThrow(gibDirScale * normPower);
        }

        // Turning off the ragdoll and every child collider ends grabbing and stops further
        // collisions on this object.
        if (this.ragdoll != null)
            this.ragdoll.Disable();

        foreach (Collider collider in this.GetComponentsInChildren<Collider>())
            collider.enabled = false;

        // From here FixedUpdate takes only the death and teardown path.
        this.isDead = true;

        if (this._enemyItem != null)
        {
            // Unlocks the enemy item only when there is no killer or the killer is not an enemy;
            // the item message is shown only on the first unlock.
            if (deathInfo.killer == null || deathInfo.killer.Type != EntityType.Enemy)
            {
                if (!Services.LocalProfile.IsUnlocked(this._enemyItem))
                {
                    Services.HudGui.ItemMsgGui.ShowItem(this._enemyItem, false);
                }

                Services.LocalProfile.UnlockItem(this._enemyItem);
            }
        }
    }
    private void OnAddVelocity(Vector2 velocity)
    {
        // Knockback is applied only while the current position is inside the positionable's
        // bounds.
        if (this.positionable.IsInBounds(this.positionable.Position))
            this.moveable.AddVelocity(velocity);
    }
    private bool isPained = false;
    /// <summary>
    /// Ignored during pain or knockdown, while ragdolling and while frozen; otherwise it cancels
    /// behavior and plays Pain, and OnPainDone resumes behavior.
    /// </summary>
    private void OnPained()
    {
        if (this.isKnockedDown || this.isPained)
            return;

        if (this.UsingRagdoll)
            return;

        if (this.statusable.IsFrozen)
            return;

        this.behaviorable.Cancel();

        this.isPained = true;
        this.graphics.PlayAnimation(BaseGraphics.AnimationType.Pain, 0, this.OnPainDone);
    }

    private void OnPainDone()
    {
        this.isPained = false;

        // A knockdown that starts during the pain animation takes over the resume, so behavior is
        // not resumed twice.
        if (!this.isKnockedDown)
            this.behaviorable.Resume();
    }

    private bool isKnockedDown = false;
    /// <summary>
    /// Unlike pain, this can interrupt a running pain animation. The chain is Knockdown animation,
    /// then Getup, then OnGetupDone, which restores the collider layers and resumes behavior.
    /// </summary>
    private void OnKnockedDown()
    {
        if (this.isKnockedDown)
            return;

        if (this.UsingRagdoll)
            return;

        if (this.statusable.IsFrozen)
            return;

        this.behaviorable.Cancel();

        this.isKnockedDown = true;
        this.isPained = false;
        this.graphics.PlayAnimation(BaseGraphics.AnimationType.Knockdown, 0, OnKnockdownDone);

        // baseColliders is non-null only when _hasKnockdownLayer was set in Awake; the root
        // object's layer is never changed.
        if (this.baseColliders != null)
        {
            foreach (Collider collider in this.baseColliders)
            {
                if (collider.gameObject != this.gameObject)
                    collider.gameObject.layer = (int)this._knockdownLayer;
            }
        }
    }
    private void OnKnockdownDone()
    {
        this.graphics.PlayAnimation(BaseGraphics.AnimationType.Getup, 0, OnGetupDone);
    }
    private void OnGetupDone()
    {
        this.isKnockedDown = false;
        
        if (this.baseColliders != null)
        {
            // Restores by index, relying on startingLayers being filled in the same order as
            // baseColliders in Awake.
            for (int i = 0; i < baseColliders.Length; i++)
                this.baseColliders[i].gameObject.layer = (int)this.startingLayers[i];
        }

        this.behaviorable.Resume();
    }

    /// <summary>
    /// isDead stays true while the revive animation plays, so FixedUpdate keeps to the death path.
    /// Clearing gotDeathCall stops the teardown, and OnResurrectDone later turns the colliders back
    /// on and resumes behavior.
    /// </summary>
    private void OnResurrected()
    {
        this.isDead = true;

        this.gotDeathCall = false;
        this.graphics.Revive(this.OnResurrectDone);

        if (this.equipable != null)
            this.equipable.SendReattach();
    }
    private void OnResurrectDone()
    {
        foreach (Collider collider in this.GetComponentsInChildren<Collider>())
            collider.enabled = true;

        this.isDead = false;
        this.behaviorable.Resume();
    }
    private void OnNullfied()
    {
        this.behaviorable.Nullify();
    }

    /// <summary>
    /// Both hit methods pass straight to the killable component; TestHit uses its test logic and
    /// DoHit applies the hit.
    /// </summary>
    public HitResult DoHit(IEntity attacker, HitData data)
    {
        return this.killable.DoHitLogic(attacker, data);
    }
    public HitResult TestHit(IEntity attacker, HitData data)
    {
        return this.killable.TestHitLogic(attacker, data);
    }
    /// <summary>
    /// A target 40 units away with a _targetDistance of 30 only stops movement. A closer target
    /// flips the root scale and the graphics toward it, plays Move and hands the target to the
    /// moveable.
    /// </summary>
    public void MoveTo(WorldPosition targetPosition)
    {
        Vector3 distance = targetPosition - this.Position;
        float magnitude = distance.magnitude;

        if (magnitude > this._targetDistance)
        {
            this.moveable.IsMoving = false;
            return;
        }

        this.transform.localScale = new Vector3(distance.x < 0.0f ? -1.0f : 1.0f, 1.0f, 1.0f);
        this.graphics.TurnTo(distance.x);
        this.graphics.PlayAnimation(BaseGraphics.AnimationType.Move);
        this.moveable.Target = targetPosition;
    }

    /// <summary>
    /// Layers are recorded before anything else changes them. NetworkView is guaranteed by
    /// RequireComponent, and the graphics are cloned at the current position and told to follow
    /// this transform. OnDeath is added with +=, while the other killable callbacks replace any
    /// earlier handler.
    /// </summary>
    private void Awake()
    {
        if (this._hasKnockdownLayer)
        {
            this.baseColliders = this.GetComponentsInChildren<Collider>();
            this.startingLayers = new UnityLayer[this.baseColliders.Length];
            for (int i = 0; i < this.baseColliders.Length; i++)
                this.startingLayers[i] = (UnityLayer)this.baseColliders[i].gameObject.layer;
        }

        this.networkEntity = new NetworkEntity(this, this.networkView.viewID);

        this.positionable = this.GetComponent<Positionable>();
        this.moveable = this.GetComponent<MoveableBase>();
        this.killable = this.GetComponent<KillableBase>();
        this.statusable = this.GetComponent<StatusableBase>();
        this.behaviorable = this.GetComponent<BehaviorableBase>();
        this.magicVars = this.GetComponent<MagicVarsBase>();
        this.equipable = this.GetComponent<EquipableBase>();

        // Seeds the logic position from where the object was placed.
        this.positionable.Position = this.transform.position;

        this.graphics = (BaseGraphics)MonoBehaviour.Instantiate(this._baseGraphics, this.transform.position, Quaternion.identity);
        this.graphics.Target = this.transform;
        this.graphics.PlayAnimation(BaseGraphics.AnimationType.Idle);

        this.ragdoll = graphics.Ragdoll;

        this.killable.OnAddVelocity = this.OnAddVelocity;
        this.killable.OnDeath += this.OnDeath;
        this.killable.OnPained = this.OnPained;
        this.killable.OnKnockedDown = this.OnKnockedDown;
        this.killable.OnResurrected = this.OnResurrected;
        this.killable.OnNullified = this.OnNullfied;
        this.killable.OnCheckWillGib = this.CheckWillGib;

        this.statusable.Graphics = this.graphics;

        // Only enemies with an item are registered with the level data.
        if (this._enemyItem != null)
            Services.LevelManager.LevelData.RegisterSpawnedEnemy(this);
    }
    /// <summary>
    /// Faces the closest wizard, or a random side when none is found, and equips the base items as
    /// a new list. Killable sounds are turned on only from here onward.
    /// </summary>
    void Start()
    {
        IWizard wizard = Services.GetClosestWizard(this.Position, true);

        if (wizard != null)
        {
            WorldPosition target = wizard.Position;
            float dist = target.X - this.Position.X;

            this.graphics.TurnTo(dist);
        }
        else
        {
            this.graphics.TurnTo(UnityEngine.Random.value < 0.5f ? -1.0f : 1.0f);
        }

        if (this._baseEquips != null && this._baseEquips.Length > 0 && this.equipable != null)
        {
            List<EquipableItem> baseEquip = new List<EquipableItem>(this._baseEquips);
            this.equipable.SetItems(baseEquip);
        }
        
        this.killable.PlaySounds = true;
    }
    /// <summary>
    /// Releases the ragdoll, the statuses, the network entity and the cloned graphics, each only
    /// when present.
    /// </summary>
    private void OnDestroy()
    {
        if (this.ragdoll != null && this.ragdoll.Activated)
            this.ragdoll.Disable();

        if (this.statusable != null)
            this.statusable.Destroy();

        if (this.networkEntity != null)
            this.networkEntity.Destroy();

        if (this.graphics != null)
            this.graphics.Remove();
    }

    /// <summary>
    /// Set by the RPC or, when resurrection is impossible, by realDeathTimer running out.
    /// </summary>
    bool gotDeathCall = false;
    [RPC]
    public void RPC_Enemy_Died()
    {
        this.gotDeathCall = true;
    }

    /// <summary>
    /// Seconds a dead enemy that cannot resurrect waits before acting as if the death call had
    /// arrived.
    /// </summary>
    float realDeathTimer = 0.25f;

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime gives the fixed step. Once dead and the death call has
    /// arrived, the server turns off state sync on the NetworkView. The object is destroyed when
    /// the graphics report death, no resurrection is possible and the death call has arrived.
    /// </summary>
    void FixedUpdate()
    {
        if (this.isDead)
        {
            if (!this.killable.CanResurrect)
            {
                this.realDeathTimer -= Time.deltaTime;
                if (this.realDeathTimer < 0.0f)
                    this.gotDeathCall = true;
            }

            if (Services.NetworkManager.IsServer && this.gotDeathCall)
            {
                this.networkView.stateSynchronization = NetworkStateSynchronization.Off;
                this.networkView.enabled = false;
            }
            if (this.graphics.IsDead && !this.killable.CanResurrect && this.gotDeathCall)
            {
                Destroy(gameObject);
            }
            return;
        }

        // A landed ragdoll that is not held is restored; otherwise the transform follows the
        // ragdoll in X and Y and keeps its own Z.
        if (this.UsingRagdoll)
        {
            if (this.ragdollGrabPoint == null && this.ragdoll.HitGround)
            {
                this.RestoreFromRagdoll();
            }
            else
            {
                WorldPosition position = this.ragdoll.Position;
                this.transform.position = new Vector3(position.X, position.Y, this.transform.position.z);

                // The flying timer runs down only while the enemy is not held.
                if (this.ragdollGrabPoint == null)
                {
                    this.flyingDeathTimer -= Time.deltaTime;

                    if (this.flyingDeathTimer <= 0.0f)
                    {
                        // Kill entity once the flying timer runs out
                        Element element = Services.LogicData.Elements.GetElementForType(Elements.Piercing);
                        // Picks the power so that power times the piercing base damage is 1000; a
                        // base damage of 50 gives 20.
                        float power = 1000.0f / element.BaseDamage;

                        List<QuickElement> quickElements = Element.Combine(power, element, DefaultLogicModifier.Global);
                        HitData hitData = new HitData(DefaultLogicModifier.Global, transform.position, quickElements,
                                    HitData.HitMode.Normal, 0.0f, null);

                        // The enemy is its own killer, so its Type is Enemy and OnDeath does not
                        // unlock its item; ForceGib makes CheckWillGib choose a gib.
                        KillableBase.DeathInfo deathInfo = new KillableBase.DeathInfo(KillableBase.GibMode.ForceGib, 0, this, hitData);
                        this.killable.ForceKill(1.0f, Vector3.one, deathInfo);
                    }
                }
            }
        }
        else
        {
            // Without a ragdoll, the logic position follows the transform on every fixed step.
            this.positionable.Position = this.transform.position;
        }
    }

    /// <summary>
    /// Non-null exactly while the enemy is held; IsGrabbed reads it.
    /// </summary>
    private IRagdollGrabPoint ragdollGrabPoint;

    private float ragdollOffsetX;
    private float grabPositionY;
    
    private Vector3 logicTransformOffset;


    [SerializeField]
    private float _flyingDeathTime = 10.0f;
    private float flyingDeathTimer;

    /// <summary>
    /// X comes from where the ragdoll landed and Y from the height recorded in TryGrab. The ragdoll
    /// is turned off before the graphics are forced into place, and then movement, the health bar
    /// and behavior come back.
    /// </summary>
    private void RestoreFromRagdoll()
    {
        this.moveable.enabled = true;
        this.flyingDeathTimer = this._flyingDeathTime;

        this.Position = new WorldPosition(this.ragdoll.Position.X, this.grabPositionY);
        this.ragdoll.Disable();
        this.graphics.ForcePosition();

        this.killable.ShowHealthBar(true);
        this.behaviorable.Resume();
    }

    private Ragdoll ragdoll;
    private Collider[] baseColliders;
    private UnityLayer[] startingLayers;
    private bool isDead = false;

    /// <summary>
    /// Ignored while frozen; true faces right by setting both the graphics and the root x scale.
    /// </summary>
    private void DirectionChanged(bool dir)
    {
        if (this.statusable.IsFrozen)
            return;

        if (this.graphics != null)
            this.graphics.TurnTo(dir ? 1.0f : -1.0f);

        this.transform.localScale = new Vector3(dir ? 1.0f : -1.0f, 1.0f, 1.0f);
    }

    private int lastCastMode;
}
