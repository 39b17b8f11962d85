/*
 * Runs a wall spell object whose health is a countdown timer. While armed, it periodically hits
 * everything within a radius, loses time every fixed step and when damaged, and destroys itself at
 * zero. MakeWall instantiates the prefab, either networked or local, and arms it through
 * SendEnable and PlaceAt. It then builds its effects, announces it to other peers by RPC, and
 * records it per owning player in a static registry that caps each player's walls. Copies on other
 * peers stay harmless: they show effects, mirror timer changes through the damage RPC and
 * disappear on the destroy RPC. OnDestroy stops effects and unregisters the wall.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagicWall : MagicObject, IEntity
{
    /// <summary>
    /// Base lifetime; PlaceAt scales it by the square root of the element count and by timeMod.
    /// </summary>
    [SerializeField]
    private float _time = 10f;
    /// <summary>
    /// Timer units lost per second while the wall is armed.
    /// </summary>
    [SerializeField]
    private float _timeDecrease = 1f;
    /// <summary>
    /// Seconds between area hit traces; the default of 0.25 gives four traces per second.
    /// </summary>
    [SerializeField]
    private float _damageTime = 0.25f;

    /// <summary>
    /// Starts true and only PlaceAt clears it. While true, DoFixedUpdate neither traces hits nor
    /// counts the timer down, so unarmed copies never expire on their own.
    /// </summary>
    private bool harmless = true;

    private MagicVarsBase magicVars;

    /// <summary>
    /// Remaining life, which IEntity also reports as health; startTime is its upper bound and the
    /// divisor for the health percentage.
    /// </summary>
    private float timer;
    private float startTime;

    /// <summary>
    /// While positive, stream-mode hits are answered with Cooldown instead of damage.
    /// </summary>
    private float hitTimer;
    private float damageTimer;
    private float radius;
    private HitData hitData;
    private WorldPosition tracePos;
    /// <summary>
    /// Created once in Awake, passed to every area trace, and cleared in OnDestroy.
    /// </summary>
    private MagicUtility.OnHitEntityFunc hitFunc;

    private RpcWrapper<int, byte[]> enabledRpc;
    private RpcWrapper destroyedRpc;
    private RpcWrapper<float> gotDamageRpc;
    private List<IBaseEffect> effects;

    /// <summary>
    /// Walls per owning player, oldest first; RegisterWall evicts from the front to enforce the
    /// cap.
    /// </summary>
    private static Dictionary<NetworkPlayer, List<MagicWall>> AllActiveWalls = new Dictionary<NetworkPlayer, List<MagicWall>>();
    private NetworkPlayer owner;
    #region IEntity
    EntityType IEntity.Type
    {
        get
        {
            return EntityType.SpellObject;
        }
    }

    EntitySubType IEntity.SubType
    {
        get
        {
            return EntitySubType.None;
        }
    }

    /// <summary>
    /// Subtracts every element's Damage from the timer, then clamps it to startTime so negative
    /// damage cannot extend life past the start. For example, with startTime 10 and timer 9, damage
    /// of -3 gives 12, clamped to 10. The returned amount is the overkill: a timer at -2 reports 2.
    /// </summary>
    HitResult IEntity.DoHit(IEntity attacker, HitData data)
    {
        if (data.Mode == HitData.HitMode.Stream && hitTimer > 0)
        {
            return new HitResult(HitResult.HitMode.Cooldown, 0f);
        }
        float prevTimer = timer;
        foreach (QuickElement element in data.Damage)
        {
            timer -= element.Damage;
        }
        timer = Mathf.Min(startTime, timer);
        if (gotDamageRpc != null)
        {
            // The delta is taken after clamping, so peers receive the real change.
            float delta = timer - prevTimer;
            gotDamageRpc.Call(RPCMode.Others, delta);
        }
        return new HitResult(HitResult.HitMode.Normal, -Mathf.Min(0f, timer));
    }

    /// <summary>
    /// Applies the same cooldown rule as DoHit but leaves the timer untouched.
    /// </summary>
    HitResult IEntity.TestHit(IEntity attacker, HitData data)
    {
        if (data.Mode == HitData.HitMode.Stream && hitTimer > 0)
        {
            return new HitResult(HitResult.HitMode.Cooldown, 0f);
        }
        return new HitResult(HitResult.HitMode.Normal, 0f);
    }

    void IEntity.SetPosition(WorldPosition pos)
    {
        transform.position = (Vector3)pos;
    }

    bool IEntity.IsImmune(Elements element)
    {
        return false;
    }

    bool IEntity.IsWeak(Elements element)
    {
        return false;
    }

    float IEntity.CurrentHealth
    {
        get
        {
            return timer;
        }
    }

    float IEntity.CurrentHealthPercent
    {
        get
        {
            return timer / startTime;
        }
    }

    void IEntity.Stop()
    {
    }
    void IEntity.UpdateEquips()
    {
    }
    void IEntity.ScaleMaxHealth(float scale)
    {
    }

    /// <summary>
    /// Returns 0 when the object has no MagicVarsBase component.
    /// </summary>
    float IEntity.VariableForMagic(MagicVariables magic)
    {
        if (magicVars != null)
        {
            return magicVars.VariableForMagic(magic);
        }
        return 0f;
    }


    WorldPosition IEntity.Position
    {
        get
        {
            return (WorldPosition)transform.position;
        }
    }

    GameObject IEntity.GameObject
    {
        get
        {
            return gameObject;
        }
    }

    BaseEffectParams IEntity.EffectData
    {
        get
        {
            return new BaseEffectParams();
        }
    }

    ICaster IEntity.Caster
    {
        get
        {
            return null;
        }
    }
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
            return null;
        }
    }

    bool IEntity.IsOnGround
    {
        get
        {
            return true;
        }
    }

    bool IEntity.IsDead
    {
        get
        {
            return false;
        }
    }

    BaseGraphics IEntity.Graphics
    {
        get
        {
            return null;
        }
    }

    ILogicModifier IEntity.LogicModifier
    {
        get
        {
            return DefaultLogicModifier.Global;
        }
    }
    #endregion

    /// <summary>
    /// With remove set and the list already holding MaxWalls or more, exactly one wall, the oldest
    /// at index 0, is destroyed and dropped before the new one is appended. For example, with
    /// MaxWalls 3 and three walls, the first goes and the count stays 3. The owner is stored so
    /// OnDestroy can find the right list.
    /// </summary>
    private static void RegisterWall(NetworkPlayer player, MagicWall newWall, bool remove)
    {
        List<MagicWall> playerWalls;
        if (AllActiveWalls.TryGetValue(player, out playerWalls))
        {
            if (remove && playerWalls.Count >= Services.LogicData.MaxWalls)
            {
                playerWalls[0].DoDestroy();
                playerWalls.RemoveAt(0);
            }
            playerWalls.Add(newWall);
        }
        else
        {
            playerWalls = new List<MagicWall>();
            playerWalls.Add(newWall);
            AllActiveWalls.Add(player, playerWalls);
        }
        newWall.owner = player;
    }

    /// <summary>
    /// Walls are keyed by the caster's network owner, or by the local player when there is no
    /// caster.
    /// </summary>
    public static MagicWall MakeWall(MagicWall prefab, StatusConditions addStatus, WorldPosition pos, float triggerRadius, float timeMod, List<QuickElement> elements, List<BaseEffect> effects, NetworkEntity caster, IMagicInfo spawner)
    {
        MagicWall wall;
        if (Services.NetworkManager.NetworkInUse)
        {
            wall = (MagicWall)Network.Instantiate(prefab, (Vector3)pos, Quaternion.identity, (int)NetworkGroup.All);
        }
        else
        {
            wall = (MagicWall)UnityEngine.Object.Instantiate(prefab, (Vector3)pos, Quaternion.identity);
        }
        wall.SendEnable(elements, caster, timeMod, triggerRadius, effects, addStatus, spawner);
        RegisterWall(caster != null ? caster.Id.owner : Network.player, wall, true);
        return wall;
    }

    /// <summary>
    /// Arms the wall locally first, then sends only the attack's network index and serialized
    /// elements, so other peers rebuild effects from the spell data instead of receiving them.
    /// </summary>
    private void SendEnable(List<QuickElement> elements, NetworkEntity caster, float timeMod, float triggerRadius, List<BaseEffect> effects, StatusConditions addStatus, IMagicInfo magic)
    {
        WorldPosition position = (WorldPosition)transform.position;

        ILogicModifier modifier = caster != null ? caster.Entity.LogicModifier : DefaultLogicModifier.Global;
        PlaceAt(position, triggerRadius, elements, magic.AttackId, timeMod, modifier, addStatus);
        CreateEffects(effects);

        if (Services.NetworkManager.NetworkInUse)
        {
            byte[] sentData = QuickElement.SerializeList(elements);
            enabledRpc = new RpcWrapper<int, byte[]>(networkView, MagicWall_GotEnabled);
            enabledRpc.Call(RPCMode.Others, magic.NetworkIndex, sentData);
        }
    }

    /// <summary>
    /// Runs on the other peers. The magic is cast to WallSpellInfo to get effects, harmless stays
    /// true, and the wall is registered under the sender without eviction.
    /// </summary>
    [RPC]
    private void MagicWall_GotEnabled(int magicId, byte[] elementData, NetworkMessageInfo info)
    {
        IMagicInfo magic = Services.StaticDatabase.GetMagicForId(magicId);

        List<QuickElement> elements = QuickElement.DeserializeList(elementData);
        harmless = true;
        CreateEffects(((WallSpellInfo)magic).Data.GetEffects(elements));
        gotDamageRpc = new RpcWrapper<float>(networkView, MagicWall_ReceiveDamage);
        RegisterWall(info.sender, this, false);
    }

    [RPC]
    private void MagicWall_GotDestroy()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Applies the sender's delta directly, without clamping.
    /// </summary>
    [RPC]
    private void MagicWall_ReceiveDamage(float delta)
    {
        timer += delta;
    }

    /// <summary>
    /// Routes the base class's kill through DoDestroy so other peers are told as well.
    /// </summary>
    protected override void OnKilled()
    {
        DoDestroy();
    }

    /// <summary>
    /// Replaces the effect list; each effect is owned by this object and spawned at its current
    /// position.
    /// </summary>
    public void CreateEffects(List<BaseEffect> baseEffects)
    {
        BaseEffectParams p = default(BaseEffectParams);
        p.owner = gameObject;
        effects = new List<IBaseEffect>();
        foreach (BaseEffect baseEffect in baseEffects)
        {
            IBaseEffect eff = Services.Factory.CreateEffect(baseEffect, p, transform.position, 1f, null);
            effects.Add(eff);
        }
    }

    public void PlaceAt(WorldPosition position, float radius, List<QuickElement> elements, int attackId, float timeMod, ILogicModifier mod, StatusConditions addStatus)
    {
        tracePos = position;
        transform.position = (Vector3)position;
        // For example, _time 10 with 4 elements and timeMod 1.5 gives 10 × 2 × 1.5 = 30. With no
        // elements the timer is 0, and the first armed fixed update destroys the wall.
        this.timer = this.startTime = _time * Mathf.Sqrt((float)elements.Count) * timeMod;
        this.radius = radius;
        HitData.HitOptions options = new HitData.HitOptions(false, 0, false);
        options.attackId = attackId;
        hitData = new HitData(mod, (Vector3)position, elements, HitData.HitMode.Normal, -1f, options);
        // Extra statuses are OR-merged into those already on the hit data.
        hitData.AdditionalStatus |= addStatus;
        harmless = false;
        // Zero makes the first armed fixed update trace immediately.
        damageTimer = 0f;
        enabled = true;
        hitTimer = 0f;
        if (Services.NetworkManager.NetworkInUse)
        {
            // Only the peer that places the wall gets a destroy RPC, so only its DoDestroy
            // notifies the others.
            destroyedRpc = new RpcWrapper(networkView, MagicWall_GotDestroy);
        }
    }

    private bool HitEntity(IEntity ent, HitData data)
    {
        return ent.DoHit(this, data).Mode != HitResult.HitMode.Ignored;
    }

    protected override void Awake()
    {
        base.Awake();
        this.magicVars = this.GetComponent<MagicVarsBase>();
        hitFunc = HitEntity;
        networkView.group = (int)NetworkGroup.All;
    }

    /// <summary>
    /// Stops every remaining effect and removes the wall from its owner's list. Remove does nothing
    /// if RegisterWall already evicted it.
    /// </summary>
    protected override void OnDestroy()
    {
        this.hitFunc = null;
        if (effects != null)
        {
            foreach (IBaseEffect effect in effects)
            {
                if (effect != null)
                {
                    effect.StopEffect();
                }
            }
        }
        List<MagicWall> playerWalls;
        if (AllActiveWalls.TryGetValue(owner, out playerWalls))
        {
            playerWalls.Remove(this);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Notifies peers before destroying locally, when a destroy RPC exists.
    /// </summary>
    public void DoDestroy()
    {
        if (destroyedRpc != null)
        {
            destroyedRpc.Call(RPCMode.Others);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// The cooldown always ticks. The area trace, which passes hitFunc and therefore calls DoHit on
    /// each entity, and the timer countdown run only when armed.
    /// </summary>
    protected override void DoFixedUpdate()
    {
        if (hitTimer > 0f)
        {
            hitTimer -= Time.deltaTime;
        }

        if (!harmless)
        {
            this.damageTimer -= Time.deltaTime;
            if (this.damageTimer <= 0f)
            {
                MagicUtility.TraceAreaLevelCollider(this.radius, (Vector3)this.tracePos, this.hitData, this.hitFunc);
                this.damageTimer = this._damageTime;
            }
            this.timer -= Time.deltaTime * this._timeDecrease;
            if (this.timer <= 0f)
            {
                this.DoDestroy();
            }
        }
    }
}
