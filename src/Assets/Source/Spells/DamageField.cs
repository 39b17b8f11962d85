/*
 * Damages entities inside a trigger at a fixed interval. Awake turns the AttackData entries into
 * one combined element list and a single HitData that is reused for every hit. OnTriggerStay
 * collects entities on the accepted layers. DoFixedUpdate, on the server or in single-player,
 * counts down the timer and hits each collected entity, playing an effect and a sound for each
 * normal hit. It then clears the list so the next trigger callbacks rebuild it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Defines a field that causes damage to entities over time.
/// </summary>
[AddComponentMenu("iMagicka/Level/Damage field")]
public class DamageField : PauseableUpdateBehaviour
{
    /// <summary>
    /// Defines an affinity for a certain element and how much damage that element causes.
    /// </summary>
    [Serializable]
    public class AttackData
    {
        [SerializeField]
        private float _baseDamage = 1.0f;
        /// <summary>
        /// Gets the base damage.
        /// </summary>
        /// <value>
        /// The base damage.
        /// </value>
        public float BaseDamage { get { return this._baseDamage; } }

        [SerializeField]
        private Elements _damageType = Elements.Physical;
        /// <summary>
        /// Gets the type of the damage.
        /// </summary>
        /// <value>
        /// The type of the damage.
        /// </value>
        public Elements DamageType { get { return this._damageType; } }
    }

    /// <summary>
    /// Defines how the damage field should treat gibbing.
    /// </summary>
    public enum GibMode
    {
        /// <summary>
        /// Gib naturally.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Always gib.
        /// </summary>
        ForceGib,
        /// <summary>
        /// Never gib.
        /// </summary>
        UnforceGib,
    }

    [SerializeField]
    private float _damageTime = 0.25f;

    [SerializeField]
    private DamageField.AttackData[] _attackData;

    [SerializeField]
    private int _attackDataId = 13000;

    [SerializeField]
    private int _hitDeathVariation;

    [SerializeField]
    private DamageField.GibMode _gibMode;

    [SerializeField]
    private bool _cancelKnockback;

    [SerializeField]
    private bool _knockdown;

    [SerializeField]
    private bool _toWorldPosition = true;

    [SerializeField]
    private bool _ignoreFlying = true;

    [SerializeField]
    private BaseQuickEffect _hitEffect;

    [SerializeField]
    private SoundClip _hitSnd;

    /// <summary>
    /// Entities reported by OnTriggerStay since the last DoFixedUpdate. The Contains check keeps
    /// each entity in the list only once.
    /// </summary>
    private List<BaseEntity> collidingEntities = new List<BaseEntity>();
    /// <summary>
    /// Starts at zero, so the first tick on the server deals damage immediately. Later hits come
    /// about every _damageTime seconds.
    /// </summary>
    private float damageTimer;

    private HitData hitData;

    private void OnTriggerStay(Collider other)
    {
        int layer = other.gameObject.layer;

        // Layer 21 always passes and layer 20 passes only when _ignoreFlying is false; all other
        // layers are ignored.
        if (layer != 21 && (this._ignoreFlying || layer != 20))
        {
            return;
        }

        BaseEntity entity = MagicUtility.GetEntityFromCollider(other);

        if (entity != null && !this.collidingEntities.Contains(entity))
        {
            this.collidingEntities.Add(entity);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (this._toWorldPosition)
        {
            this.transform.position = (Vector3)(WorldPosition)this.transform.position;
        }

        // Setup hit attack data.
        List<Element> elements = new List<Element>(this._attackData.Length);
        List<float> strengths = new List<float>(this._attackData.Length);

        ElementOwner elementOwner = Services.LogicData.Elements;

        for (int i = 0; i < this._attackData.Length; i++)
        {
            Element element = elementOwner.GetElementForType(this._attackData[i].DamageType);
            elements.Add(element);
            // Strength is the configured damage relative to the element's own base damage. For
            // example, 2 against an element base of 4 gives 0.5.
            strengths.Add(this._attackData[i].BaseDamage / element.BaseDamage);
        }

        List<QuickElement> combinedAttackData = Element.Combine(strengths, elements, DefaultLogicModifier.Global);

        HitData.HitOptions hitOptions = new HitData.HitOptions(this._knockdown, 0, false);
        // Normal leaves the gib options at their defaults. ForceGib sets forceGib, and UnforceGib
        // sets both forceGib and noKill.
        if (this._gibMode == GibMode.ForceGib)
        {
            hitOptions.forceGib = true;
        }
        else if (this._gibMode == GibMode.UnforceGib)
        {
            hitOptions.forceGib = true;
            hitOptions.noKill = true;
        }
        // The cast wraps values outside 0–255; for example, 256 becomes 0.
        hitOptions.deathVariation = (byte)this._hitDeathVariation;
        hitOptions.attackId = this._attackDataId;

        float magnitude = 0.0f;
        if (this._cancelKnockback)
        {
            // -1 is passed as the hit magnitude to request knockback cancelling; otherwise 0 is
            // used.
            magnitude = -1.0f;
        }

        this.hitData = new HitData(DefaultLogicModifier.Global, Vector3.zero, combinedAttackData, HitData.HitMode.Physical, magnitude, hitOptions);
    }

    private bool HitEntity(IEntity entity, HitData data)
    {
        data.Position = base.transform.position;

        return entity.DoHit(null, data).Mode != HitResult.HitMode.Ignored;
    }

    protected override void DoFixedUpdate()
    {
        if (Services.NetworkManager.IsServerOrSingle)
        {
            this.damageTimer -= Time.deltaTime;

            if (this.damageTimer <= 0f)
            {
                // The loop runs backwards so that RemoveAt does not shift entries not yet visited.
                // Destroyed Unity objects compare equal to null and are dropped here.
                for (int i = this.collidingEntities.Count - 1; i >= 0; i--)
                {
                    BaseEntity entity = this.collidingEntities[i];

                    if (entity != null)
                    {
                        Vector3 epos = entity.transform.position;
                        // The HitData is shared, so its position is overwritten for each entity
                        // before its hit.
                        this.hitData.Position = epos;
                        HitResult result = entity.Entity.DoHit(DummyEntity.Global, this.hitData);

                        // The effect and sound play only for hits whose result is Normal.
                        if (result.Mode == HitResult.HitMode.Normal)
                        {
                            Services.Factory.CreateQuickEffect(this._hitEffect, epos);
                            if (this._hitSnd != null)
                            {
                                Services.SoundManager.PlayPositionedSound(this._hitSnd, epos);
                            }
                        }
                    }
                    else
                    {
                        this.collidingEntities.RemoveAt(i);
                    }
                }

                this.damageTimer = this._damageTime;
            }
        }

        // The list is cleared on every call, even between damage ticks and off the server. A hit
        // therefore reaches only entities the trigger reported again since the previous call.
        this.collidingEntities.Clear();
    }
}
