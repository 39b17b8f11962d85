using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a Magick that teleports the caster to an approiate position
/// </summary>
public class TeleportMagic : IMagic
{
    #region MagicInfo struct
    [Serializable]
    public class MagicInfo
    {
        #region Variables
        [SerializeField]
        int _castMode;
        [SerializeField]
        BaseQuickEffect _effect;
        [SerializeField]
        bool _ignoreTriggers;
        [SerializeField]
        InfoObject _nameInfo;

        [SerializeField]
        float _maxHealthForDamage = 100.0f;
        [SerializeField]
        Elements _damageType = Elements.Physical;
        [SerializeField]
        float _baseDamage = 2000.0f;
        [SerializeField]
        float _traceRadius = 0.25f;
        #endregion

        #region Properties
        /// <summary>
        /// What cast mode to use
        /// </summary>
        public int CastMode
        {
            get { return _castMode; }
        }
        public BaseQuickEffect Effect
        {
            get { return _effect; }
        }
        /// <summary>
        /// The maximum health for the entities that it does damage to
        /// </summary>
        public float MaxHealthForDamage
        {
            get { return _maxHealthForDamage; }
        }
        /// <summary>
        /// The type of damage that is done to the cast-over entities
        /// </summary>
        public Elements DamageType
        {
            get { return _damageType; }
        }
        /// <summary>
        /// The base damage (depends on the damage type)
        /// </summary>
        public float BaseDamage
        {
            get { return _baseDamage; }
        }
        /// <summary>
        /// The max distance allowed to cast over another entity
        /// </summary>
        public float TraceRadius
        {
            get { return _traceRadius; }
        }
        /// <summary>
        /// Should we ignore trigger collider objects when teleporting
        /// </summary>
        public bool IgnoreTriggers
        {
            get { return _ignoreTriggers; }
        }
        /// <summary>
        /// The name info
        /// </summary>
        public InfoObject NameInfo
        {
            get { return _nameInfo; }
        }
        #endregion
    }
    #endregion

    #region Variables
    MagicInfo info;
    IEntity checkEntity;
    HitData.HitOptions hitOpts;
    List<QuickElement> damage;
    #endregion
    public TeleportMagic(IMagicInfo magicInfo, MagicInfo info) : base(magicInfo)
    {
        this.info = info;

        Element dmgElement = Services.LogicData.Elements.GetElementForType(info.DamageType);
        damage = Element.Combine(info.BaseDamage / dmgElement.BaseDamage, dmgElement, DefaultLogicModifier.Global);
        
        hitOpts = new HitData.HitOptions(false, 0, false);
        hitOpts.forceGib = true;
        hitOpts.attackId = magicInfo.AttackId;
    }

    #region Properties
    public override bool CanSwitchElements
    {
        get { return false; }
    }

    public override InfoObject NameInfo
    {
        get { return info.NameInfo; }
    }
    #endregion

    #region Methods

    private bool HitEntityNotCaster(IEntity entity, HitData data)
    {
        if ((object)entity != checkEntity)
        {
            if (entity.CurrentHealth < info.MaxHealthForDamage)
            {
                return entity.DoHit(checkEntity, data).Mode != HitResult.HitMode.Ignored;
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Called when the magick is invoked
    /// </summary>
    /// <returns>Invokation data</returns>
    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        if (caster.Caster != null)
        {
            caster.Caster.QuickCast(info.CastMode);
        }

        Vector3 start = (Vector3)caster.Position;
        Services.Factory.CreateQuickEffect(info.Effect, start, 1.0f, null);
        Rect levelBounds = Services.LevelManager.LevelBounds;
        start.y = Mathf.Clamp(start.y, levelBounds.yMin, levelBounds.yMax);

        if (!network)
        {
            checkEntity = caster;

            Vector3 lastPos = position;
            if (!info.IgnoreTriggers)
            {
                RaycastHit hit;
                Vector3 dir = position - start;
                float range = dir.magnitude;
                dir.Normalize();
                if (Physics.Raycast(start, dir, out hit, range, 2048))
                {
                    lastPos = position = hit.point;
                }
            }

            //Try to find other entities
            Collider[] cols = Physics.OverlapSphere(position, info.TraceRadius);
            bool shouldTrace = false;
            foreach (var col in cols)
            {
                BaseEntity be = col.gameObject.GetComponent<BaseEntity>();
                if (be != null)
                {
                    //Only if an entity is too strong should we do the next check
                    shouldTrace |= be.Entity.CurrentHealth > info.MaxHealthForDamage | be.Entity.VariableForMagic(MagicVariables.Teleport) > 0.5f;
                }
            }

            //Ignore ourself in the raycast
            Rigidbody myBody = checkEntity.GameObject.rigidbody;
            if (shouldTrace)
            {
                Vector3 p0 = start;
                Vector3 p1 = lastPos - p0;
                var mag = p1.magnitude;
                p1 /= mag;
                //Find all entities we should not pass
                RaycastHit[] hits = Physics.SphereCastAll(p0, info.TraceRadius, p1, mag);
                float bestDist = 0.0f;
                bool success = false;
                foreach (var hit in hits)
                {
                    if (hit.rigidbody == myBody)
                        continue;
                    if (hit.distance > bestDist)
                    {
                        bestDist = hit.distance;
                        success = true;
                    }
                }

                //Didn't find anything so far, it success will be false
                if (!success)
                {
                    bestDist = mag;
                }

                lastPos = p0 + p1 * (bestDist - info.TraceRadius);
            }
            else
            {
                //Hit all found entities that are not strong enough with a teleport spell
                HitData hit = new HitData(DefaultLogicModifier.Global, Vector3.zero, damage, HitData.HitMode.TeleportDamage,
                    0.0f, hitOpts);
                foreach (var col in cols)
                {
                    BaseEntity be = col.gameObject.GetComponent<BaseEntity>();
                    if (be != null && be.Entity != checkEntity)
                    {
                        be.Entity.DoHit(checkEntity, hit);
                    }
                }
            }
            caster.SetPosition((WorldPosition)lastPos);
        }
        return new IMagic.InvokationData()
        {
            network = network,
            mode = MagicContinueMode.None
        };
    }
    /// <summary>
    /// Called when there's a quick invokation
    /// </summary>
    /// <param name="data">The quick invokation data</param>
    public override void QuickInvoke(IMagic.QuickInvokationData data)
    {
        base.QuickInvoke(data);
        hitOpts.attackIdVar = data.attackIdVar;
        if (data.caster != null)
        {
            DoInvoke(data.caster, data.position, data.elements, false, 0);
            SendData(0, data.position.x, data.position.y);
        }
        hitOpts.attackIdVar = 0;
    }
    /// <summary>
    /// Called when we receive custom network data
    /// </summary>
    /// <param name="id">The data id</param>
    /// <param name="data1">The x position of the effect</param>
    /// <param name="data2">The y position of the effect</param>
    public override void ReceiveData(int id,float data1, float data2)
    {
        WorldPosition wp = new WorldPosition(data1, data2);
        Services.Factory.CreateQuickEffect(info.Effect, (Vector3)wp, 1.0f, null);
    }
    #endregion
}
