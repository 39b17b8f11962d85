/*
 * Runs a wizard entity by wiring its sibling components (health, statuses, movement, path
 * following, equipment) behind the ICaster, IEntity and IWizard interfaces. Awake caches those
 * components, creates a separate graphics instance and hooks the KillableBase and PathFollower
 * callbacks. Start creates the NetworkEntity, builds the equipment list and replays any move
 * request that arrived before it. Move and cast requests are gated by the dead, knocked-down and
 * frozen state, and lastCastMode records an active cast so it can resume after getting up. Death,
 * knock-down and resurrection arrive through killable callbacks, which toggle colliders and the
 * revive hint and apply a target position saved while dead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PathFollower))]
public sealed class LocalWizard : MonoBehaviour, ICaster, IEntity, IWizard
{
    /// <summary>
    /// Supplies the graphics prefab, cast height offset, gib thresholds and hit flash effect used
    /// below.
    /// </summary>
    [SerializeField]
    private PlayerData _data;

    /// <summary>
    /// Indexed by Index in UpdateEquips and GetMultiplayerColor, so it needs an entry for every
    /// Index a wizard can get.
    /// </summary>
    [SerializeField]
    private ItemIdEquip[] _multiplayerColors;

    [SerializeField]
    private BaseEffect _disconnectEffect;

    [SerializeField]
    private GameObject _reviveHintPrefab;

    /// <summary>
    /// UpdateEquips uses the first entry whose Setting matches the current difficulty; later
    /// matches are ignored.
    /// </summary>
    [SerializeField]
    private DifficultyData[] _difficultySettings;

    private NetworkEntity networkEntity;

    private BaseGraphics graphics;

    private KillableBase killable;

    private StatusableBase statusable;

    private MoveableBase moveable;

    private MagicVarsBase magicVars;

    private EquipableBase equipable;

    private PathFollower pathFollower;

    /// <summary>
    /// Stays true during a revive; the public IsDead combines it with isReviving.
    /// </summary>
    private bool isDead;

    private bool isKnockedDown;

    private bool isReviving;

    private bool isStarted;

    /// <summary>
    /// Decides how a target saved while dead is applied on revival: teleport when false, run there
    /// when true.
    /// </summary>
    private bool scriptedMovement;

    /// <summary>
    /// Set when a move request arrives before Start (MoveTo, RunTo) or while dead (RunTo); Start or
    /// the resurrection callbacks consume it.
    /// </summary>
    private bool targetPositionSaved;

    private WorldPosition cachedTargetPosition;

    private bool collisionEnabled;

    /// <summary>
    /// Filled once in Awake and used only by the CollisionEnabled setter.
    /// </summary>
    private Collider[] colliders;

    private GameObject reviveHintObject;

    private WizardVoidFunc onDie;

    private WizardBoolFunc onCancelMagic;

    /// <summary>
    /// -1 means no sustained cast is in progress; any other value is the mode passed to StartCast
    /// or PrepareToCast.
    /// </summary>
    private int lastCastMode = -1;

    /// <summary>
    /// Raised only by IEntity.SetPosition; ForcePosition and the internal position writes do not
    /// raise it.
    /// </summary>
    public event LocalWizard.PositionChangeFunc OnPositionSet;

    public static event LocalWizard.WizardFunc OnWizardCreation;

    public static event LocalWizard.WizardFunc OnWizardDeath;

    event WizardVoidFunc IWizard.OnDie
    {
        add
        {
            this.onDie += value;
        }
        remove
        {
            this.onDie -= value;
        }
    }

    event WizardBoolFunc IWizard.OnCancelMagic
    {
        add
        {
            this.onCancelMagic += value;
        }
        remove
        {
            this.onCancelMagic -= value;
        }
    }

    EntityType IEntity.Type
    {
        get
        {
            return EntityType.Player;
        }
    }

    EntitySubType IEntity.SubType
    {
        get
        {
            return EntitySubType.None;
        }
    }

    GameObject IEntity.GameObject
    {
        get
        {
            return base.gameObject;
        }
    }

    BaseEffectParams IEntity.EffectData
    {
        get
        {
            return this.graphics.EffectData;
        }
    }

    IEntity IWizard.ActualEntity
    {
        get
        {
            return this;
        }
    }

    BaseGraphics IEntity.Graphics
    {
        get
        {
            return this.graphics;
        }
    }

    ILogicModifier IEntity.LogicModifier
    {
        get
        {
            return this.equipable;
        }
    }

    /// <summary>
    /// Goes through the private Position setter, so Y is clamped to the level bounds, but no
    /// OnPositionSet event fires.
    /// </summary>
    void IWizard.ForcePosition(WorldPosition position)
    {
        this.Position = position;
    }

    /// <summary>
    /// Before Start, only the last target is kept and replayed from Start. After that, the request
    /// is dropped while frozen, dead (including reviving) or knocked down.
    /// </summary>
    void IWizard.MoveTo(WorldPosition targetPosition)
    {
        if (!this.isStarted)
        {
            this.targetPositionSaved = true;
            this.cachedTargetPosition = targetPosition;
            return;
        }
        if (this.statusable.IsFrozen || this.isDead || this.isKnockedDown)
        {
            return;
        }
        // The equipment's logic modifier may consume the move; when it returns true, neither path
        // following nor the move animation starts.
        bool moveHandled = ((IEntity)this).LogicModifier.OnMoveHook(targetPosition, true);
        if (!moveHandled)
        {
            this.pathFollower.MoveToPosition(targetPosition, this.moveable.MoveSpeed);
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Move, 0, null);
        }
    }

    /// <summary>
    /// Same as MoveTo but at RunSpeed. It also keeps the target while dead, so the wizard ends up
    /// there after resurrection.
    /// </summary>
    void IWizard.RunTo(WorldPosition targetPosition)
    {
        if (!this.isStarted)
        {
            this.targetPositionSaved = true;
            this.cachedTargetPosition = targetPosition;
            return;
        }
        // The target is cached even though the gate below still returns for a dead wizard.
        if (this.isDead)
        {
            this.cachedTargetPosition = targetPosition;
            this.targetPositionSaved = true;
        }
        if (this.statusable.IsFrozen || this.isDead || this.isKnockedDown)
        {
            return;
        }
        bool moveHandled = ((IEntity)this).LogicModifier.OnMoveHook(targetPosition, true);
        if (!moveHandled)
        {
            this.pathFollower.MoveToPosition(targetPosition, this.moveable.RunSpeed);
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Move, 0, null);
        }
    }

    bool IWizard.CanMoveTo(WorldPosition targetPosition)
    {
        return !this.isDead && !this.isKnockedDown && this.pathFollower.CanMoveTo(targetPosition);
    }

    /// <summary>
    /// True only when the element carries a danger and the wizard already has the status of that
    /// danger type.
    /// </summary>
    bool IWizard.TestElementForDanger(Element element)
    {
        return element.HasDanger && this.statusable.HasStatus(element.DangerType);
    }

    bool IWizard.IsMoving
    {
        get
        {
            return this.moveable.IsMoving;
        }
    }

    bool IWizard.CanCast
    {
        get
        {
            return !this.isKnockedDown && !this.isDead;
        }
    }

    KillableBase IWizard.KillableBase
    {
        get
        {
            return this.killable;
        }
    }

    /// <summary>
    /// The setter enables or disables only the colliders cached in Awake. Die and OnResurrectDone
    /// toggle colliders directly and leave this flag unchanged.
    /// </summary>
    bool IWizard.CollisionEnabled
    {
        get
        {
            return this.collisionEnabled;
        }
        set
        {
            this.collisionEnabled = value;
            for (int i = 0; i < this.colliders.Length; i++)
            {
                Collider collider = this.colliders[i];
                collider.enabled = value;
            }
        }
    }

    /// <summary>
    /// The mode is recorded even when knocked down or frozen, so OnGetupDone can call this again to
    /// restore the cast pose.
    /// </summary>
    void IWizard.PrepareToCast(int mode)
    {
        if (this.isDead)
        {
            return;
        }
        this.lastCastMode = mode;
        this.moveable.IsMoving = false;
        if (!this.isKnockedDown && !this.statusable.IsFrozen)
        {
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Cast, mode, null);
        }
    }

    void IWizard.StopCast()
    {
        ((ICaster)this).StopCast();
    }

    HitResult IEntity.DoHit(IEntity attacker, HitData data)
    {
        // Damage resolution is delegated entirely to KillableBase.
        return this.killable.DoHitLogic(attacker, data, false, 1f);
    }

    HitResult IEntity.TestHit(IEntity attacker, HitData data)
    {
        return this.killable.TestHitLogic(attacker, data);
    }

    float IEntity.CurrentHealth
    {
        get
        {
            return this.killable.Health;
        }
    }

    float IEntity.CurrentHealthPercent
    {
        get
        {
            return this.killable.HealthPercent;
        }
    }

    bool IEntity.IsImmune(Elements element)
    {
        return this.statusable.IsImmune(element);
    }

    bool IEntity.IsWeak(Elements element)
    {
        return this.statusable.IsWeak(element);
    }

    void IEntity.SetPosition(WorldPosition pos)
    {
        this.Position = pos;
        if (this.OnPositionSet != null)
        {
            this.OnPositionSet(pos);
        }
    }

    void IEntity.Stop()
    {
        this.pathFollower.Stop();
    }

    void IEntity.ScaleMaxHealth(float scale)
    {
        this.killable.ScaleMaxHealth(scale);
    }

    /// <summary>
    /// Returns 0 when the object has no MagicVarsBase component.
    /// </summary>
    float IEntity.VariableForMagic(MagicVariables magic)
    {
        if (this.magicVars != null)
        {
            return this.magicVars.VariableForMagic(magic);
        }
        return 0f;
    }

    ICaster IEntity.Caster
    {
        get
        {
            return this;
        }
    }

    /// <summary>
    /// Always null, so a wizard offers no grab handling through this interface.
    /// </summary>
    IGrabbable IEntity.Grabbable
    {
        get
        {
            return null;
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
    /// A wizard always reports itself as grounded.
    /// </summary>
    bool IEntity.IsOnGround
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Ignored while dead, frozen or during a sustained cast. Unlike StartCast, it leaves
    /// lastCastMode at -1, so it never blocks later casts.
    /// </summary>
    void ICaster.QuickCast(int mode)
    {
        if (this.isDead)
        {
            return;
        }
        if (this.statusable.IsFrozen)
        {
            return;
        }
        if (this.lastCastMode != -1)
        {
            return;
        }
        ((IEntity)this).Stop();
        this.graphics.PlayAnimation(BaseGraphics.AnimationType.Quickcast, mode, null);
    }

    /// <summary>
    /// The mode is recorded even when the animation is skipped for a dead or frozen wizard. This
    /// makes a later StopCast or getup still treat a cast as active.
    /// </summary>
    void ICaster.StartCast(int mode)
    {
        if (!this.isDead && !this.statusable.IsFrozen)
        {
            ((IEntity)this).Stop();
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Cast, mode, null);
        }
        this.lastCastMode = mode;
    }

    /// <summary>
    /// CastEnd plays only if a cast was recorded and the wizard can still animate. The recorded
    /// mode is cleared in every case.
    /// </summary>
    void ICaster.StopCast()
    {
        if (!this.isKnockedDown && this.lastCastMode != -1 && !this.isDead && !this.statusable.IsFrozen)
        {
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.CastEnd, this.lastCastMode, null);
        }
        this.lastCastMode = -1;
    }

    void ICaster.TurnTo(float direction)
    {
        // A positive direction faces +1; zero or a negative value faces -1.
        this.DirectionChanged(direction > 0f);
    }

    Vector3 ICaster.CastPosition
    {
        get
        {
            // The cast origin is the wizard's position raised to the configured CastOffset height.
            return this.Position.ToHeight(this._data.CastOffset);
        }
    }

    /// <summary>
    /// Status immunity is switched on in every case; existing statuses are also cleared only when
    /// disableStatuses is true.
    /// </summary>
    void IWizard.StartScriptedMovement(bool disableStatuses)
    {
        this.scriptedMovement = true;
        if (disableStatuses)
        {
            this.statusable.DisableStatusesForCutscene();
        }
        this.statusable.ImmuneToStatuses = true;
    }

    void IWizard.StopScriptedMovement()
    {
        this.scriptedMovement = false;
        this.statusable.ImmuneToStatuses = false;
    }

    public WorldPosition Position
    {
        get
        {
            return this.transform.position;
        }
        private set
        {
            WorldPosition worldPosition = value;
            // Only Y is limited. For example, with bounds yMin 0 and yMax 10, a requested Y of 12
            // is stored as 10.
            worldPosition.Y = Mathf.Clamp(worldPosition.Y, Services.LevelManager.LevelBounds.yMin, Services.LevelManager.LevelBounds.yMax);
            this.transform.position = worldPosition;
        }
    }

    /// <summary>
    /// Selects both the peer profile and the multiplayer color entry in UpdateEquips.
    /// </summary>
    public int Index { get; set; }

    public ItemIdEquip GetMultiplayerColor(int index)
    {
        return this._multiplayerColors[index];
    }

    /// <summary>
    /// The idle animation is skipped while knocked down, so the knockdown and getup chain is not
    /// cut short.
    /// </summary>
    private void ReachTarget()
    {
        if (!this.isKnockedDown)
        {
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Idle, 0, null);
        }
    }

    private void DirectionChanged(bool dir)
    {
        if (!this.statusable.IsFrozen)
        {
            this.graphics.TurnTo(dir ? 1f : -1f);
        }
    }

    private void AddVelocity(Vector2 velocity)
    {
        this.moveable.AddVelocity(velocity);
    }

    /// <summary>
    /// With HealthPercentForGib 0.5, a deathPower of 0.7 gibs and 0.3 does not. ForceGib gibs at
    /// any power, and UnforceGib never does. The graphics must also support the Gib death mode.
    /// </summary>
    private bool CheckWillGib(float deathPower, KillableBase.DeathInfo deathInfo)
    {
        bool forceGib = deathInfo.gibMode == KillableBase.GibMode.ForceGib;
        bool willGib = deathPower >= this._data.HealthPercentForGib || forceGib;
        if (deathInfo.gibMode == KillableBase.GibMode.UnforceGib)
        {
            willGib = false;
        }
        return willGib && this.graphics.HasDeathMode(BaseGraphics.DeathMode.Gib);
    }

    private void Die(float deathPower, Vector3 gibDirScale, KillableBase.DeathInfo deathInfo)
    {
        // Frozen status at death selects variation 2, which is passed to the gib kill below.
        int variation = deathInfo.deathVariation;
        if (this.statusable.HasStatus(StatusConditions.Frozen))
        {
            variation = 2;
        }
        // Statuses are stopped before the onDie listeners run, so those listeners see a wizard
        // with no active statuses.
        this.statusable.StopAllStatuses();
        if (this.onDie != null)
        {
            this.onDie(this);
        }
        ((IEntity)this).Stop();
        if (!this.CheckWillGib(deathPower, deathInfo))
        {
            this.graphics.Kill(deathInfo.deathVariation, BaseGraphics.DeathMode.Die);
        }
        else
        {
            // Rescales deathPower to 0..1 across the gib range. For example, with ForGib 0.5,
            // GibMax 1.0 and power 0.75, (0.75-0.5)/0.5 gives 0.5, which halves gibDirScale. An
            // empty or inverted range uses full power.
            float gibPowerRange = this._data.HealthPercentGibMax - this._data.HealthPercentForGib;
            if (gibPowerRange > 0f)
            {
                deathPower = Mathf.Clamp((deathPower - this._data.HealthPercentForGib) / gibPowerRange, 0f, 1f);
            }
            else
            {
                deathPower = 1f;
            }
            this.graphics.Kill(variation, BaseGraphics.DeathMode.Gib, gibDirScale * deathPower);
            this.equipable.SendThrow(gibDirScale * deathPower);
        }
        // All child colliders are disabled so the body stops colliding; OnResurrectDone re-enables
        // them.
        Collider[] componentsInChildren = base.GetComponentsInChildren<Collider>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            Collider collider = componentsInChildren[i];
            collider.enabled = false;
        }
        // The revive hint appears only for wizards other than the local one. It is created once,
        // parented to this wizard with the prefab's local scale and position, and reused on later
        // deaths.
        if (Services.GetLocalWizard().ActualEntity != this)
        {
            if (this.reviveHintObject == null)
            {
                this.reviveHintObject = (GameObject)UnityEngine.Object.Instantiate(this._reviveHintPrefab);
                this.reviveHintObject.transform.localScale = this._reviveHintPrefab.transform.localScale;
                this.reviveHintObject.transform.parent = base.transform;
                this.reviveHintObject.transform.localPosition = this._reviveHintPrefab.transform.localPosition;
            }
            NGUITools.SetActive(this.reviveHintObject, true);
        }
        // Set after the graphics and equipment calls, so OnWizardDeath listeners already see the
        // wizard as dead.
        this.isDead = true;
        if (LocalWizard.OnWizardDeath != null)
        {
            LocalWizard.OnWizardDeath(this);
        }
    }

    /// <summary>
    /// A hit flash effect is spawned at the wizard only when change is positive.
    /// </summary>
    private void HealthChanged(int change)
    {
        if (change > 0)
        {
            Services.Factory.CreateEffect(this._data.HitFlashEffect, ((IEntity)this).EffectData, base.transform.position, 1f, null);
        }
    }

    /// <summary>
    /// Ignored if already knocked down or dead. It cancels magic with false, stops path following,
    /// then chains Knockdown, Getup and OnGetupDone through animation callbacks.
    /// </summary>
    private void OnKnockedDown()
    {
        if (!this.isKnockedDown && !this.IsDead)
        {
            if (this.onCancelMagic != null)
            {
                this.onCancelMagic(this, false);
            }
            this.pathFollower.Stop();
            this.isKnockedDown = true;
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Knockdown, 0, new BaseGraphics.AnimationFunc(this.OnKnockdownDone));
        }
    }

    private void OnKnockdownDone()
    {
        this.graphics.PlayAnimation(BaseGraphics.AnimationType.Getup, 0, new BaseGraphics.AnimationFunc(this.OnGetupDone));
    }

    /// <summary>
    /// Clearing isKnockedDown first lets PrepareToCast play the cast animation again for a cast
    /// still held.
    /// </summary>
    private void OnGetupDone()
    {
        this.isKnockedDown = false;
        if (this.lastCastMode != -1)
        {
            ((IWizard)this).PrepareToCast(this.lastCastMode);
        }
    }

    private void OnResurrected()
    {
        if (this.reviveHintObject != null)
        {
            NGUITools.SetActive(this.reviveHintObject, false);
        }
        // isDead stays true while isReviving is set, so movement and casting stay blocked, yet the
        // public IsDead already reports false.
        this.isDead = true;
        this.isReviving = true;
        this.graphics.Revive(new BaseGraphics.AnimationFunc(this.OnResurrectDone));
        this.equipable.SendReattach();
        // Outside scripted movement, a saved target teleports the wizard at once; under scripted
        // movement, OnResurrectDone runs there instead.
        if (this.targetPositionSaved && !this.scriptedMovement)
        {
            this.targetPositionSaved = false;
            this.Position = this.cachedTargetPosition;
        }
    }

    /// <summary>
    /// Ends the revive by re-enabling the colliders and clearing both death flags. A saved target
    /// is either run to or discarded, so it never carries over.
    /// </summary>
    private void OnResurrectDone()
    {
        Collider[] componentsInChildren = base.GetComponentsInChildren<Collider>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            Collider collider = componentsInChildren[i];
            collider.enabled = true;
        }
        this.isDead = false;
        this.isReviving = false;
        if (this.targetPositionSaved && this.scriptedMovement)
        {
            this.targetPositionSaved = false;
            this.pathFollower.MoveToPosition(this.cachedTargetPosition, this.moveable.RunSpeed);
            this.graphics.PlayAnimation(BaseGraphics.AnimationType.Move, 0, null);
        }
        else
        {
            this.targetPositionSaved = false;
        }
    }

    /// <summary>
    /// Cancels magic with true, where a knockdown passes false.
    /// </summary>
    private void OnNullified()
    {
        if (this.onCancelMagic != null)
        {
            this.onCancelMagic(this, true);
        }
    }

    private void OnLevelEnd()
    {
        this.killable.HealthBar.Visible = false;
    }

    /// <summary>
    /// Components must be cached before anything else, because the Position setter, graphics wiring
    /// and DirectionChanged depend on them. Some killable callbacks are replaced by assignment
    /// while OnDeath and OnHealthChange are added with +=.
    /// </summary>
    private void Awake()
    {
        base.networkView.group = 5;
        // Writing through the setter clamps the spawn Y to the level bounds.
        this.Position = base.transform.position;
        this.magicVars = base.GetComponent<MagicVarsBase>();
        this.killable = base.GetComponent<KillableBase>();
        this.statusable = base.GetComponent<StatusableBase>();
        this.moveable = base.GetComponent<MoveableBase>();
        this.pathFollower = base.GetComponent<PathFollower>();
        this.equipable = base.GetComponent<EquipableBase>();
        // The graphics are a separate scene object that follows this transform through Target, so
        // OnDestroy has to remove or hand them off explicitly.
        this.graphics = (BaseGraphics)UnityEngine.Object.Instantiate(this._data.Graphics, base.transform.position, Quaternion.identity);
        this.graphics.Target = base.transform;
        this.killable.OnAddVelocity = new KillableBase.OnAddVelocityFunc(this.AddVelocity);
        this.killable.OnDeath += new KillableBase.OnDeathFunc(this.Die);
        this.killable.OnHealthChange += new KillableBase.OnHealthChangeFunc(this.HealthChanged);
        this.killable.OnKnockedDown = new KillableBase.VoidFunc(this.OnKnockedDown);
        this.killable.OnResurrected = new KillableBase.VoidFunc(this.OnResurrected);
        this.killable.OnNullified = new KillableBase.VoidFunc(this.OnNullified);
        this.killable.OnCheckWillGib = new KillableBase.CheckWillGibFunc(this.CheckWillGib);
        this.pathFollower.OnReachTarget = new PathFollower.OnReachTargetFunc(this.ReachTarget);
        this.pathFollower.OnChangeDirection = new PathFollower.OnChangeDirectionFunc(this.DirectionChanged);
        this.colliders = base.GetComponentsInChildren<Collider>();
        this.collisionEnabled = true;
        // Gives the wizard an initial facing of +1; this needs statusable to be cached already.
        this.DirectionChanged(true);
    }

    /// <summary>
    /// For a non-owned wizard outside a level change, a disconnect effect is spawned from the
    /// graphics' effect data and the reference is cleared, so Remove is skipped. Otherwise the
    /// graphics are removed.
    /// </summary>
    private void OnDestroy()
    {
        if (this.networkEntity != null)
        {
            if (!this.networkEntity.IsOwner && !Services.IsChangingLevel)
            {
                Services.Factory.CreateEffect(this._disconnectEffect, this.graphics.EffectData, 1f, null);
                this.graphics = null;
            }
            this.networkEntity.Destroy();
        }
        if (this.graphics != null)
        {
            this.graphics.Remove();
        }
    }

    /// <summary>
    /// Builds the equipment list from the peer's profile, falling back to the local profile when
    /// none exists. Level additional equips and the difficulty equip are appended, and the list is
    /// sorted by ascending Priority before being handed to EquipableBase.
    /// </summary>
    public void UpdateEquips()
    {
        List<EquipableItem> items = new List<EquipableItem>();
        // Starts true when networking is off, so no multiplayer color is substituted or inserted.
        bool colorEquipped = !Services.NetworkManager.NetworkInUse;
        IPeerProfile peerProfile = Services.GetProfile(this.Index);
        if (peerProfile == null)
        {
            peerProfile = Services.LocalProfile;
        }
        LevelData levelData = Services.LevelManager.LevelData;
        foreach (ItemIdEquip itemIdEquip in peerProfile.GetActiveEquips())
        {
            // Under networking, only the first Color item is replaced by this Index's multiplayer
            // color; any later Color items go through the override branch.
            if (!colorEquipped && itemIdEquip.ItemPrefab.Type == EquipableItem.ItemType.Color)
            {
                items.Add(this._multiplayerColors[this.Index].ItemPrefab);
                colorEquipped = true;
            }
            else
            {
                // A level override replaces the item. If the level declares an override for this
                // type but gives no item, the slot is dropped entirely.
                ItemIdEquip equipOverride = levelData.GetEquipOverride(itemIdEquip.ItemPrefab.Type);
                if (equipOverride != null)
                {
                    items.Add(equipOverride.ItemPrefab);
                }
                else if (!levelData.HasEquipOverride(itemIdEquip.ItemPrefab.Type))
                {
                    items.Add(itemIdEquip.ItemPrefab);
                }
            }
        }
        EquipableItem[] additionalEquips = levelData.GetAdditionalEquips();
        if (additionalEquips != null)
        {
            foreach (EquipableItem equipableItem in additionalEquips)
            {
                if (equipableItem != null)
                {
                    items.Add(equipableItem);
                }
            }
        }
        DifficultySetting difficulty = Services.GameSettings.Difficulty;
        if (this._difficultySettings != null)
        {
            DifficultyData[] difficultySettings = this._difficultySettings;
            for (int j = 0; j < difficultySettings.Length; j++)
            {
                DifficultyData difficultyData = difficultySettings[j];
                if (difficultyData.Setting == difficulty)
                {
                    if (difficultyData.Equip != null)
                    {
                        items.Add(difficultyData.Equip);
                    }
                    break;
                }
            }
        }
        // When no Color item was among the active equips, the multiplayer color is inserted before
        // the first item of higher Priority, or appended. For example, priorities 1, 3, 5 with
        // color priority 4 give 1, 3, 4, 5.
        if (!colorEquipped)
        {
            EquipableItem itemPrefab = this._multiplayerColors[this.Index].ItemPrefab;
            for (int k = 0; k < items.Count; k++)
            {
                if (itemPrefab.Priority < items[k].Priority)
                {
                    items.Insert(k, itemPrefab);
                    colorEquipped = true;
                    break;
                }
            }
            if (!colorEquipped)
            {
                items.Add(itemPrefab);
            }
        }
        // A final sort orders all items by Priority, including the additional and difficulty
        // equips appended unordered.
        items.Sort((EquipableItem a, EquipableItem b) => a.Priority - b.Priority);
        this.equipable.SetItems(items);
    }

    /// <summary>
    /// Runs after Awake, so graphics and components exist. The network entity and equipment are set
    /// up before isStarted flips and the saved move is replayed.
    /// </summary>
    private void Start()
    {
        this.graphics.ScaleMoveAnimationSpeed(this.moveable.MoveSpeed);
        this.statusable.Graphics = this.graphics;
        this.networkEntity = new NetworkEntity(this, base.networkView.viewID);
        this.UpdateEquips();
        // Must be set before the replay, or MoveTo would only cache the target again.
        this.isStarted = true;
        if (this.targetPositionSaved)
        {
            ((IWizard)this).MoveTo(this.cachedTargetPosition);
            this.targetPositionSaved = false;
        }
        if (LocalWizard.OnWizardCreation != null)
        {
            LocalWizard.OnWizardCreation(this);
        }
        IWizard localWizard = Services.GetLocalWizard();
        // Killable sounds are enabled only for the wizard that is the local one.
        if (localWizard != null && localWizard.ActualEntity == this)
        {
            this.killable.PlaySounds = true;
        }
    }

    /// <summary>
    /// Reports false while a revive is in progress even though the internal flag is still true.
    /// </summary>
    public bool IsDead
    {
        get
        {
            return this.isDead && !this.isReviving;
        }
    }

    public bool IsReviving
    {
        get
        {
            return this.isReviving;
        }
    }

    /// <summary>
    /// Pairs a difficulty setting with an optional extra equip that UpdateEquips adds at that
    /// difficulty.
    /// </summary>
    [Serializable]
    public class DifficultyData
    {
        [SerializeField]
        private DifficultySetting _setting;

        [SerializeField]
        private EquipableItem _equip;

        public DifficultySetting Setting
        {
            get
            {
                return this._setting;
            }
        }

        public EquipableItem Equip
        {
            get
            {
                return this._equip;
            }
        }
    }

    /// <summary>
    /// Signature of OnPositionSet, carrying the new position.
    /// </summary>
    public delegate void PositionChangeFunc(WorldPosition pos);

    /// <summary>
    /// Signature of the static creation and death events, which pass the wizard concerned.
    /// </summary>
    public delegate void WizardFunc(IWizard wizard);
}
