using System;
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
    [Serializable]
    public class EffectGroup
    {
        [SerializeField]
        private BaseEffect _load;
        [SerializeField]
        private BaseQuickEffect _self;
        [SerializeField]
        private BaseQuickEffect _personalBarrier;
        [SerializeField]
        private BaseEffect _spray;
        [SerializeField]
        private BaseEffect _beam;
        [SerializeField]
        private BaseEffect _lightning;
        [SerializeField]
        private BaseEffect _projectile;
        [SerializeField]
        private BaseEffect _wall;
        [SerializeField]
        private BaseEffect _miniProjectile;
        [SerializeField]
        private BaseQuickEffect _projectileExplosion;
        [SerializeField]
        private BaseQuickEffect _projectileExplosionBig;
        [SerializeField]
        private BaseQuickEffect _mineExplosion;
        [SerializeField]
        private BaseEffect _chargeEffect;


        public BaseEffect Load                  { get { return this._load; } }
        public BaseQuickEffect Self             { get { return this._self; } }
        public BaseQuickEffect PersonalBarrier  { get { return this._personalBarrier; } }
        public BaseEffect Spray                 { get { return this._spray; } }
        public BaseEffect Beam                  { get { return this._beam; } }
        public BaseEffect Lightning             { get { return this._lightning; } }
        public BaseEffect Projectile            { get { return this._projectile; } }
        public BaseEffect Wall                  { get { return this._wall; } }
        public BaseEffect MiniProjectile        { get { return this._miniProjectile; } }
        public BaseQuickEffect ProjectileExplosion { get { return this._projectileExplosion; } }
        public BaseQuickEffect ProjectileExplosionBig { get { return this._projectileExplosionBig; } }
        public BaseQuickEffect MineExplosion    { get { return this._mineExplosion; } }
        public BaseEffect ChargeEffect          { get { return this._chargeEffect; } }
    }


    [SerializeField]
    private EffectGroup _fireEffects;
    [SerializeField]
    private EffectGroup _waterEffects;
    [SerializeField]
    private EffectGroup _coldEffects;
    [SerializeField]
    private EffectGroup _lifeEffects;
    [SerializeField]
    private EffectGroup _thunderEffects;
    [SerializeField]
    private EffectGroup _iceEffects;
    [SerializeField]
    private EffectGroup _steamEffects;
    [SerializeField]
    private EffectGroup _earthEffects;
    [SerializeField]
    private EffectGroup _shieldEffects;


    [SerializeField]
    private BaseQuickEffect _physicalExplosion;
    [SerializeField]
    private BaseQuickEffect _mineExplosion;
    [SerializeField]
    private BaseEffect _shieldWall;
    [SerializeField]
    private BaseEffect _personalBarrierBase;
    [SerializeField]
    private BaseQuickEffect _worldClickFlash;


    /// <summary>
    /// Gets the effects for the fire element.
    /// </summary>
    public EffectGroup FireEffects
    {
        get
        {
            return this._fireEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the water element.
    /// </summary>
    public EffectGroup WaterEffects
    {
        get
        {
            return this._waterEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the cold element.
    /// </summary>
    public EffectGroup ColdEffects
    {
        get
        {
            return this._coldEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the life element.
    /// </summary>
    public EffectGroup LifeEffects
    {
        get
        {
            return this._lifeEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the thunder element.
    /// </summary>
    public EffectGroup ThunderEffects
    {
        get
        {
            return this._thunderEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the ice element.
    /// </summary>
    public EffectGroup IceEffects
    {
        get
        {
            return this._iceEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the steam element.
    /// </summary>
    public EffectGroup SteamEffects
    {
        get
        {
            return this._steamEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the earth element.
    /// </summary>
    public EffectGroup EarthEffects
    {
        get
        {
            return this._earthEffects;
        }
    }

    /// <summary>
    /// Gets the effects for the shield element.
    /// </summary>
    public EffectGroup ShieldEffects
    {
        get
        {
            return this._shieldEffects;
        }
    }

    /// <summary>
    /// Gets the effect for the physical explosion spell.
    /// </summary>
    public BaseQuickEffect PhysicalExplosion
    {
        get
        {
            return this._physicalExplosion;
        }
    }

    /// <summary>
    /// Gets the effect for the mine explosion.
    /// </summary>
    public BaseQuickEffect MineExplosion
    {
        get
        {
            return this._mineExplosion;
        }
    }

    /// <summary>
    /// Gets the effect for the shield wall spell.
    /// </summary>
    public BaseEffect ShieldWall
    {
        get
        {
            return this._shieldWall;
        }
    }

    public BaseQuickEffect WorldClickFlash
    {
        get
        {
            return this._worldClickFlash;
        }
    }

    public BaseEffect PersonalBarrierBase
    {
        get
        {
            return this._personalBarrierBase;
        }
    }
}
