using System;

using UnityEngine;

public abstract class KillableBase : MonoBehaviour
{
    public enum GibMode
    {
        Normal,
        ForceGib,
        UnforceGib
    }

    public struct DeathInfo
    {
        public GibMode gibMode;
        public int deathVariation;
        public float totalDamage;

        public IEntity killer;
        public HitData hitData;

        public bool willGib;

        /// <summary>
        /// totalDamage and willGib start empty and are filled in by the caller before the death
        /// callbacks run.
        /// </summary>
        public DeathInfo(GibMode mode, int var, IEntity killer, HitData hitData)
        {
            this.gibMode = mode;
            this.deathVariation = var;
            this.totalDamage = 0f;

            this.killer = killer;
            this.hitData = hitData;

            willGib = false;
        }
    }

    #region delegates and events

    public delegate void OnDeathFunc(float deathPower, Vector3 gibScale, DeathInfo deathInfo);

    public delegate void OnAddVelocityFunc(Vector2 velocity);

    public delegate void OnHealthChangeFunc(int change);

    public delegate float OnProcessDamageFunc(QuickElement dmg);

    public delegate void OnGetShieldFunc(ShieldedStatus shield, float timescale);

    public delegate void VoidFunc();

    public delegate bool CheckWillGibFunc(float deathPower, DeathInfo deathInfo);

    public event OnDeathFunc OnDeath;

    public event OnHealthChangeFunc OnHealthChange;

    #endregion

    [Serializable]
    public class KillableInfo
    {
        [Serializable]
        public class DifficultyData
        {
            [SerializeField]
            private DifficultySetting _setting = DifficultySetting.Normal;

            [SerializeField]
            private float _healthScale = 1f;

            /// <summary>
            /// Gets the entity's difficulty setting.
            /// </summary>
            public DifficultySetting Setting
            {
                get
                {
                    return _setting;
                }
            }

            /// <summary>
            /// Gets the entity's health scaling
            /// </summary>
            public float HealthScale
            {
                get
                {
                    return _healthScale;
                }
            }
        }

        #region serialized fields

        [SerializeField]
        private float _maxHealth = 100f;

        [SerializeField]
        private float _hitCooldownTime = 0.25f;

        [SerializeField]
        private NumberOwner _hitNumbers;
        
        [SerializeField]
        private Vector3 _hitNumbersOffset = Vector3.zero;

        [SerializeField]
        private HealthBar _healthBar;

        [SerializeField]
        private HealthBar _brokenHealthBar;
        
        [SerializeField]
        private Vector3 _healthBarOffset = Vector3.zero;
        
        [SerializeField]
        private HitEffectData _hitEffects;

        [SerializeField]
        private Vector3 _hitEffectsOffset = Vector3.zero;

        [SerializeField]
        private bool _pain;

        [SerializeField]
        private bool _knockdown;

        [SerializeField]
        private bool _knockback = true;

        [SerializeField]
        private bool _canResurrect;

        [SerializeField]
        private bool _isImmortal;

        [SerializeField]
        private IMagicInfo[] _attackImmunities;

        [SerializeField]
        private int[] _attackIdImmunities;

        [SerializeField]
        private DifficultyData[] _difficultySettings;

        [SerializeField]
        private SoundClip _hitSound;

        [SerializeField]
        private SoundClip _immunitySound;
        
        [SerializeField]
        private float _singleplayerHealthScale = 1f;

        #endregion

        #region the damned difficulty stuff

        private DifficultyData currentDifficulty;

        /// <summary>
        /// Count is used as a "not yet looked up" marker, so the difficulty is read only once per
        /// info. Later changes to the game's difficulty are not picked up. If no entry matches, the
        /// result stays null and no difficulty scale applies.
        /// </summary>
        private DifficultySetting checkedSetting = DifficultySetting.Count;

        private DifficultyData GetCurrentDifficulty()
        {
            if (checkedSetting == DifficultySetting.Count)
            {
                checkedSetting = Services.GameSettings.Difficulty;

                if (_difficultySettings != null)
                {
                    for (int i = 0; i < _difficultySettings.Length; i++)
                    {
                        if (_difficultySettings[i].Setting == checkedSetting)
                        {
                            currentDifficulty = _difficultySettings[i];

                            break;
                        }
                    }
                }
            }

            return currentDifficulty;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the entity's maximum unscaled health, without difficulty or network health scale factors.
        /// </summary>
        public float BaseMaxHealth
        {
            get
            {
                return _maxHealth;
            }
        }

        /// <summary>
        /// Gets the entity's health scale if the network is not being used.
        /// </summary>
        public float SinglePlayerHealthScale
        {
            get
            {
                return _singleplayerHealthScale;
            }
        }

        /// <summary>
        /// Gets the difficulty settings list.
        /// </summary>
        /// <returns>The difficulty settings.</returns>
        public DifficultyData[] GetDifficultySettings()
        {
            return _difficultySettings;
        }

        /// <summary>
        /// Gets the entity's maximum health.
        /// </summary>
        public float MaxHealth
        {
            // For example, base 100 with a difficulty scale of 1.5 and a singleplayer scale of 0.8
            // gives 120.
            get
            {
                DifficultyData currentDifficulty = GetCurrentDifficulty();

                float health = _maxHealth;

                if (currentDifficulty != null)
                {
                    health *= currentDifficulty.HealthScale;
                }

				if (!Services.NetworkManager.NetworkInUse)
				{
					health *= _singleplayerHealthScale;
				}
                
				return health;
            }
        }

        /// <summary>
        /// Gets the entity's hit cooldown time.
        /// </summary>
        public float HitCooldownTime
        {
            get
            {
                return _hitCooldownTime;
            }
        }


        /// <summary>
        /// Gets the entity's hit display.
        /// </summary>
        public NumberOwner HitNumbers
        {
            get
            {
                return _hitNumbers;
            }
        }

        /// <summary>
        /// Gets the position, relative to the entity's origin, of the entity's
        /// hit display.
        /// </summary>
        public Vector3 HitNumbersOffset
        {
            get
            {
                return _hitNumbersOffset;
            }
        }


        /// <summary>
        /// Gets the entity's health bar.
        /// </summary>
        public HealthBar HealthBar
        {
            get
            {
                return _healthBar;
            }
        }

        /// <summary>
        /// Gets the entity's broken health bar.
        /// </summary>
        public HealthBar BrokenHealthBar
        {
            get
            {
                return _brokenHealthBar;
            }
        }

        /// <summary>
        /// Gets the position, relative to the entity's origin, of the
        /// entity's health bar.
        /// </summary>
        public Vector3 HealthBarOffset
        {
            get
            {
                return _healthBarOffset;
            }
        }


        /// <summary>
        /// Gets the entity's hit effects.
        /// </summary>
        public HitEffectData HitEffects
        {
            get
            {
                return _hitEffects;
            }
        }

        /// <summary>
        /// Gets the position, relative to the entity's origin, of the entity's
        /// hit effects.
        /// </summary>
        public Vector3 HitEffectsOffset
        {
            get
            {
                return _hitEffectsOffset;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the entity has a pain animation.
        /// </summary>
        public bool Pain
        {
            get
            {
                return _pain;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has a knockdown animation.
        /// </summary>
        public bool Knockdown
        {
            get
            {
                return _knockdown;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity has or had a pushback animation
        /// in addition to having pain and knockdown.
        /// </summary>
        public bool Knockback
        {
            get
            {
                return _knockback;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the entity can
        /// be resurrected.
        /// </summary>
        public bool CanResurrect
        {
            get
            {
                return _canResurrect;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this entity is immortal.
        /// </summary>
        public bool IsImmortal
        {
            get
            {
                return _isImmortal;
            }
        }

        /// <summary>
        /// Gets the sound made by the entity when it is hit.
        /// </summary>
        public SoundClip HitSound
        {
            get
            {
                return _hitSound;
            }
        }

        /// <summary>
        /// Gets the sound made by the entity when it is immune to a hit.
        /// </summary>
        public SoundClip ImmunitySound
        {
            get
            {
                return _immunitySound;
            }
        }
        
        /// <summary>
        /// Determines whether there is an immunity to the given attack.
        /// </summary>
        /// <param name="attackId">the attack id</param>
        /// <returns>
        /// <c>true</c> if there is an immunity to the given attack; otherwise, <c>false</c>.
        /// </returns>
        public bool HasAttackImmunity(int attackId)
        {
            if (_attackImmunities != null)
            {
                foreach (IMagicInfo info in _attackImmunities)
                {
                    if (info.AttackId == attackId)
                    {
                        return true;
                    }
                }
            }

            if (_attackIdImmunities != null)
            {
                foreach (int id in _attackIdImmunities)
                {
                    if (id == attackId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
    }
    
    #region properties

    /// <summary>
    /// Gets the object's info block.
    /// </summary>
    /// <returns>The info block.</returns>
    public abstract KillableInfo GetInfo();

    /// <summary>
    /// Gets the health bar.
    /// </summary>
    public HealthBar HealthBar
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the object's play sounds.
    /// </summary>
    public bool PlaySounds
    {
        get;
        set;
    }

    /// <summary>
    /// Sets the object's info block.
    /// </summary>
    protected KillableInfo Info
    {
        // Assigning the info resets health to the full new maximum.
        set
        {
            info = value;
            oldHealth = health = realMaxHealth = RealMaxHealth;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is
    /// invincible.
    /// </summary>
    public bool Invincible
    {
        get;
        set;
    }

	/// <summary>
	/// Resets the health, max health and UI to the default values.
	/// </summary>
	public void ResetToDefault()
	{
		health = oldHealth = realMaxHealth = RealMaxHealth;

		SetupUi();
	}

    /// <summary>
    /// Gets the maximum health.
    /// </summary>
    public float MaxHealth
    {
        get
        {
            return realMaxHealth;
        }
    }

    /// <summary>
    /// Gets or sets the health.
    /// </summary>
    public float Health
    {
        get
        {
            return health;
        }
        // Moving oldHealth as well means a direct set shows no hit number for the change.
        set
        {
            oldHealth = health = value;
        }
    }

	/// <summary>
	/// Sets the health and updates the health bar.
	/// </summary>
	/// <param name="health">The health.</param>
	public void SetHealth(float health)
	{
		Health = health;

		// Refresh the health bar if this entity is the host.
		if (this.HealthBar != null)
		{
			this.HealthBar.SetHealth(HealthPercent, 1f);
		}
	}

    /// <summary>
    /// Gets the health as a percentage.
    /// </summary>
    public float HealthPercent
    {
        get
        {
            return health / realMaxHealth;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance can resurrect.
    /// </summary>
    public bool CanResurrect
    {
        get
        {
            return info.CanResurrect;
        }
    }

    /// <summary>
    /// Gets or sets the on-add-velocity delegate.
    /// </summary>
    public OnAddVelocityFunc OnAddVelocity
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the on-process-damage delegate.
    /// </summary>
    public OnProcessDamageFunc OnProcessDamage
    {
        get
        {
            return processDamage;
        }
        set
        {
            processDamage = value;
        }
    }

    /// <summary>
    /// Gets or sets the on-get-shield delegate.
    /// </summary>
    public OnGetShieldFunc OnGetShield
    {
        get;
        set;
    }
    
    /// <summary>
    /// Gets or sets an on-was-painful delegate.
    /// </summary>
    public VoidFunc OnPained
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets an on-became-knocked-down delegate.
    /// </summary>
    public VoidFunc OnKnockedDown
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets an on-resurrention delegate.
    /// </summary>
    public VoidFunc OnResurrected
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets an on-was-hit-without-effect delegate.
    /// </summary>
    public VoidFunc OnNullified
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the on-check-will-gib delegate.
    /// </summary>
    public CheckWillGibFunc OnCheckWillGib
    {
        get;
        set;
    }

    #endregion

    #region private helper methods

    /// <summary>
    /// This requires info to be set. Start calls SetupUi, which reads it, so Info must be assigned
    /// before then.
    /// </summary>
    private float RealMaxHealth
    {
        get
        {
            return info.MaxHealth * totalHealthScale;
        }
    }

    /// <summary>
    /// Immediately kills this killable. The provided death power
    /// forms the direction of the death gibbing (if any).
    /// </summary>
    /// <param name="deathPower">The death power.</param>
    /// <param name="gibDirScale">The scale to apply to the gib.</param>
    /// <param name="deathInfo">The death info.</param>
    public void ForceKill(float deathPower, Vector3 gibDirScale, DeathInfo deathInfo)
    {
        // Forced kills do not change health and skip the attacker's kill hook. The entity still
        // fires the death delegate and both level events.
        if (OnCheckWillGib != null)
        {
            deathInfo.willGib = OnCheckWillGib.Invoke(deathPower, deathInfo);
        }

        // Call the on-death delegate.
        if (OnDeath != null)
        {
            OnDeath.Invoke(deathPower, gibDirScale, deathInfo);
        }

        // Disable the health bar.
        ShowHealthBar(false);

        Services.LevelManager.LevelData.FireOnKilledEntityEvent(
            -1, thisEntity.Entity, deathInfo.killer, deathInfo);
        Services.LevelManager.LevelData.FireOnDeathEvent(
            -1, thisEntity.Entity, deathInfo.killer, deathInfo.hitData);
    }

    /// <summary>
    /// Scales the maximum health by the given value.
    /// </summary>
    /// <param name="scale">The value.</param>
    public void ScaleMaxHealth(float scale)
    {
        // Scaling starts from RealMaxHealth, not the current maximum, so repeated calls do not
        // compound. The health percentage is kept. For example, max 200 at 60% scaled by 0.5 gives
        // max 100 and health 60.
        float healthPercent = HealthPercent;

        realMaxHealth = RealMaxHealth * scale;
        oldHealth = health = (healthPercent * realMaxHealth);

        // The bars are swapped only when both exist. Any scale below 1 selects the broken bar.
        if ((this.HealthBar != null) && (brokenHealthBar != null))
        {
            this.HealthBar.Visible = false;

            if (scale < 1f)
            {
                this.HealthBar = brokenHealthBar;
            }
            else
            {
                this.HealthBar = normalHealthBar;
            }

            this.HealthBar.Visible = true;
        }
    }

    /// <summary>
    /// Gets or sets the total health scaling.
    /// </summary>
    public float TotalHealthScale
    {
        get
        {
            return totalHealthScale;
        }
        set
        {
            // Recomputing from RealMaxHealth drops any factor applied by ScaleMaxHealth. The
            // health percentage is kept.
            float healthPercent = HealthPercent;
            totalHealthScale = value;

            realMaxHealth = RealMaxHealth;
            oldHealth = health = healthPercent * realMaxHealth;
        }
    }

    /// <summary>
    /// Displays the number given in-game.
    /// </summary>
    /// <param name="num">The number.</param>
    /// <param name="weakValue">The number color's weak value.</param>
    /// <param name="strongValue">The number color's strong value.</param>
    public void ShowHitNumbers(int num, float weakValue, float strongValue)
    {
        if (numbers != null)
        {
            Vector3 pos = transform.position + info.HitNumbersOffset;

            numbers.ShowNumber(num, pos, weakValue, strongValue);
        }
    }

	/// <summary>
	/// Shows the health bar.
	/// </summary>
	/// <param name="visible">Visibility.</param>
	public void ShowHealthBar(bool visible)
	{
		if (this.HealthBar != null)
		{
			this.HealthBar.Visible = visible;
		}
	}

    /// <summary>
    /// Links the health bar to the entity's graphics.
    /// </summary>
    public void LinkHealthBarToGraphics()
    {
        if (this.HealthBar != null)
        {
            this.HealthBar.SetToObject(thisEntity.Entity.Graphics.gameObject, info.HealthBarOffset);
        }
    }

	/// <summary>
	/// Sets up the UI.
	/// </summary>
    private void SetupUi()
    {
        // Instantiate the health bar.
        if (normalHealthBar == null && info.HealthBar != null)
        {
            normalHealthBar = (HealthBar)Instantiate(info.HealthBar);
            normalHealthBar.SetToObject(gameObject, info.HealthBarOffset);
            normalHealthBar.Visible = true;
        }

        if (brokenHealthBar == null && info.BrokenHealthBar != null)
        {
            brokenHealthBar = (HealthBar)Instantiate(info.BrokenHealthBar);
            brokenHealthBar.SetToObject(gameObject, info.HealthBarOffset);
            brokenHealthBar.Visible = false;
        }

        // Instantiate the numbers display.
        if ((numbers == null) && (info.HitNumbers != null))
        {
            numbers = (NumberOwner)Instantiate(info.HitNumbers);
            OnHealthChange += DefaultHealthChange;
        }

        // This always switches back to the normal bar, discarding a broken bar chosen by
        // ScaleMaxHealth.
        this.HealthBar = this.normalHealthBar;

        if (this.HealthBar)
        {
            this.HealthBar.SetHealth(HealthPercent, 1f);
        }
    }

    /// <summary>
    /// The default damage processor.
    /// </summary>
    /// <param name="dmg"></param>
    /// <returns></returns>
    private static float DefaultDamageProcess(QuickElement dmg)
    {
        return dmg.Damage * dmg.NormalMod;
    }

    /// <summary>
    /// The default on-health-change attribute.
    /// </summary>
    /// <param name="change">The change.</param>
    private void DefaultHealthChange(int change)
    {
        // Consecutive changes of the same sign add onto the number still on screen. For example, a
        // showing 12 followed by 5 displays 17, while a following -3 starts over at -3.
        int startVal = (!numbers.Done && Mathf.Sign(numbers.LastNumber) == Mathf.Sign(change)) ? numbers.LastNumber : 0;

        Vector3 pos = transform.position + info.HitNumbersOffset;

        numbers.ShowNumber(startVal + change, pos, currentWeakValue, currentStrongValue);
    }

    #endregion
    
    #region remote procedure call methods

    // =====================================
    // THIS FUNCTION MUST NEVER EVER EVER EVER CHANGE.
    // ... oh god pleas no ;_;
    // =====================================

    /// <summary>
    /// Remote-procedure-call method. Sends a hit command from the
    /// hit to the hit entity.
    /// </summary>
    [RPC]
    private void RPC_KillableBase_ReceiveHit(float canonicalHealth,
                                             float healthAfter,
                                             NetworkViewID otherId,
                                             byte[] data)
    {
        // Deserialize the received data.
        HitData hitData = HitData.DeserializeHitData(data);

        // Disallow damage if dead and not reviving.
        if (health <= 0f && hitData.Mode != HitData.HitMode.Reviving)
        {
            return;
        }

        // If the value received is different from the one stored, reset it.
        if (health != canonicalHealth)
        {
            health = canonicalHealth;
        }

        // Look up the attacker.
        NetworkEntity attacker = NetworkEntity.GetEntityForId(otherId);

        // Apply the hit locally.
        DoHitLogic(attacker.Entity, hitData, true, healthAfter);
    }

    #endregion

    #region other helper methods

    private void DoPlaySounds(bool immuneSnd)
    {
        if (PlaySounds)
        {
            SoundClip snd;

            if (immuneSnd)
            {
                snd = info.ImmunitySound;
            }
            else
            {
                snd = info.HitSound;
            }

            if (snd != null)
            {
                Services.SoundManager.PlayPositionedSound(snd, transform.position);
            }
        }
    }

    /// <summary>
    /// This mirrors the acceptance checks of DoHitLogic without changing any state. It does not
    /// skip the invincibility check the way networked hits do.
    /// </summary>
    public HitResult TestHitLogic(IEntity attacker, HitData data)
    {
        if (data.Mode == HitData.HitMode.Reviving)
        {
            if (health > 0f)
            {
                return new HitResult(HitResult.HitMode.Ignored, 0);
            }
            else
            {
                return new HitResult(HitResult.HitMode.Normal, 0f);
            }
        }
        else if (data.Mode == HitData.HitMode.Nullifying)
        {
            return new HitResult(HitResult.HitMode.Normal, 0f);
        }
        else
        {
            if ((health <= 0f && !info.IsImmortal) ||
                (Invincible))
            {
                return new HitResult(HitResult.HitMode.Ignored, 0f);
            }
            else if (hitTimer > 0f)
            {
				return new HitResult(HitResult.HitMode.Cooldown, 0f);
            }
            else
            {
                return new HitResult(HitResult.HitMode.Normal, 0f);
            }
        }
    }

    /// <summary>
    /// Applies a hit to this killable and, unless the hit came over the
    /// network, sends it on to the other peers.
    /// </summary>
    /// <param name="attacker">The attacker.</param>
    /// <param name="data">The data.</param>
    public HitResult DoHitLogic(IEntity attacker, HitData data, bool network = false, float healthAfter = 1f)
    {
        // This method applies a hit from any peer. A null attacker uses the global modifier. When
        // network is true, healthAfter is the sender's final health.
        ILogicModifier attModif;

        if (attacker == null)
        {
            attModif = DefaultLogicModifier.Global;
        }
        else
        {
            attModif = attacker.LogicModifier;
        }

        // ====
        // Preprocess attack information.
        // ===
        if (!network)
        {
            // Only the originating peer scales damage by entity type. The data serialized at the
            // end already carries this scaling, so receivers must not apply it again.
            data.ScaleTotalDamage(attModif.EntityTypeDamageModifier(thisEntity.Entity));
        }

        if (data.Mode == HitData.HitMode.Reviving)
        {
            // Reviving.
            if (health <= 0f)
            {
                // =====
                // Revive me!
                // =====
                
                float oldHealth = health;

                // Set the health back to normal.
                this.oldHealth = 0f;

                // The first damage element is a fraction of max health and the second is the
                // cooldown in seconds, so reviving hit data needs at least two elements. For
                // example, max 200 and 0.5 revive to 100.
                health = MaxHealth * data.Damage[0].Damage;

                if (OnHealthChange != null)
                {
                    int change = (int)(this.oldHealth - health);

                    if (change != 0)
                    {
                        OnHealthChange(change);

                        this.oldHealth = health;
                    }
                }

                // Re-enable the health bar.
                ShowHealthBar(true);

                // Refresh the health bar if this entity is the host.
                if (this.HealthBar != null)
                {
                    this.HealthBar.SetHealth(HealthPercent, 1f);
                }

                if (OnResurrected != null)
                {
                    OnResurrected();
                }

                // Set a hit timer.
                hitTimer = data.Damage[1].Damage;

                // okay so.
                // we're only going to turn on the invincibility effect
                // when the cooldown is 0.05 seconds or more.
                if (hitTimer > 0.05f && info.HitEffects != null && info.HitEffects.InvincibilityEffect != null)
                {
                    invincibilityEffect = Services.Factory.CreateEffect(
                        info.HitEffects.InvincibilityEffect,
                        thisEntity.Entity.Graphics.EffectData);
                }

                // FixedUpdate counts the timer down only while the component is enabled.
                if (hitTimer > 0f)
                {
                    enabled = true;
                }

                // Do the remote procedure call.
                if (!network && Services.NetworkManager.NetworkInUse)
                {
                    byte[] serializedData = HitData.SerializeHitData(data);
                    NetworkViewID id = NetworkEntity.GetIdForEntity(attacker);

                    sendHitRPC.Call(RPCMode.Others, oldHealth, health, id, serializedData);
                }

                // Why hello! We exist again!
                return new HitResult(HitResult.HitMode.Normal, 0f);
            }

            // If we're still alive, reviving does nothing.
            return new HitResult(HitResult.HitMode.Ignored, 0f);
        }
        else if (data.Mode == HitData.HitMode.Nullifying)
        {
            if (OnNullified != null)
            {
                OnNullified();
            }

            if (statusable != null)
            {
                statusable.NullifyStatuses();
            }

            // Do the remote procedure call.
            if (!network && Services.NetworkManager.NetworkInUse)
            {
                byte[] serializedData = HitData.SerializeHitData(data);
                NetworkViewID id = NetworkEntity.GetIdForEntity(attacker);

                // Nullifying never changes health, so both health values sent are the same.
                sendHitRPC.Call(RPCMode.Others, health, health, id, serializedData);
            }

            return new HitResult(HitResult.HitMode.Normal, 0f);
        }
        else
        {
            // Ignore hits on dead or invincible entities.
            if ((health <= 0f && !info.IsImmortal) || 
                (!network && Invincible))
            {
                return new HitResult(HitResult.HitMode.Ignored, 0f);
            }
            else if (!network && hitTimer > 0f)
            {
                return new HitResult(HitResult.HitMode.Cooldown, 0f);
            }
        }

        // This is health before this hit's damage. It is used for totalDamage, for the dealt
        // amount and as the canonical health sent to peers.
        float oldHealth2 = health;

        // ====
        // First interaction with shield. Gets it out of the way.
        // ====

        bool handleAbsolutely = true;

        if (data.Mode == HitData.HitMode.Spell)
        {
            bool hasShield = false;

            int dix = 0;
            foreach (QuickElement dat in data.Damage)
            {
                dix++;

                if (dat.ElementType == Elements.Shield)
                {
                    hasShield = true;
                }
            }

            if (hasShield && OnGetShield != null)
            {
                // dix counts all elements, not only shields. For example, 1 element gives a
                // timescale of 1, 3 give 0.5 and 5 give 0.
                float timescale = 1f - (dix - 1) / 4f;

                ShieldedStatus status = ShieldedStatus.GetStatus(data.Damage);
                OnGetShield(status, timescale);
            }

            // A spell containing a shield element deals no damage here and is handled entirely
            // through OnGetShield. Non-spell modes always take the damage path.
            handleAbsolutely = !hasShield;
        }

        // ====
        // Apply a hit, proportional to an element's magnitude.
        // ====
        if (handleAbsolutely)
        {
            float totalSpellMagnitude = 0f;
            float totalWeakSpellMagnitude = 0f;
            float totalStrongSpellMagnitude = 0f;

            float newHealth = health;

            // ===
            // Preprocessing.
            // ===
            if (info.HitEffects != null)
            {
                info.HitEffects.CreateHitEffects(data.ElementType, transform.position + info.HitEffectsOffset);
            }

            // An absolute hit sets health directly to the first element's value, bypassing
            // immunity, resistances and the max-health cap.
            if (data.Mode == HitData.HitMode.Absolute)
            {
                // Absolute.
                this.health = data.Damage[0].Damage;
            }
            else if (!info.HasAttackImmunity(data.AttackId))
            {
                modifier.OnDamageHook(attacker, data);
                Services.LevelManager.LevelData.FireOnDamageEvent(-1, thisEntity.Entity, attacker, data);

                float totalModification = data.DamageMod * modifier.TotalResistanceModifier() *
                                          attModif.DamageDistanceModifier(transform.position);

                // ===
                // Add each element that this entity takes damage from.
                // ===
                foreach (QuickElement dmg in data.Damage)
                {
                    float resistanceMod = 1f;
                    // Elements that cannot be modified take neither element resistance nor the
                    // hit-wide modification.
                    if (dmg.CanBeModified)
                    {
                        resistanceMod = modifier.ElementResistanceModifier(dmg.ElementType) * totalModification;
                    }

                    // processDamage is DefaultDamageProcess unless Awake replaced it with the
                    // statusable's processor. spellSize is the unresisted magnitude, so comparing
                    // the two classifies the element. For example, damage 10 with NormalMod 1 and
                    // resistanceMod 0.5 gives 5 < 10, which is resisted and counted as strong.
                    // Weak elements add an extra 1 each.
                    float spellDamageMagnitude = processDamage(dmg) * resistanceMod;
                    float spellSize = Mathf.Abs(dmg.Damage * dmg.NormalMod);

                    // Proportion strong elements.
                    if (Mathf.Abs(spellDamageMagnitude) < spellSize)
                    {
                        totalStrongSpellMagnitude += spellSize;
                    }

                    // Proportion weak elements.
                    else if (Mathf.Abs(spellDamageMagnitude) > spellSize)
                    {
                        totalWeakSpellMagnitude += spellSize + 1f;
                    }

                    // Proportion elements.
                    totalSpellMagnitude += spellSize;

                    // Do the damage modification.
                    health = Mathf.Min(realMaxHealth, health - spellDamageMagnitude);
                }

                // The flat DamageModAbs applies only when a statusable exists and is not exactly
                // immune to all elements.
                if (statusable != null && !statusable.IsImmuneExact(Elements.All))
                {
                    health = Mathf.Min(realMaxHealth, health - data.DamageModAbs);
                }

                // Pass the weak/strong proportioning information into the magickas.
                if (totalSpellMagnitude > 0f)
                {
                    currentWeakValue = totalWeakSpellMagnitude / totalSpellMagnitude;
                    currentStrongValue = totalStrongSpellMagnitude / totalSpellMagnitude;
                }
                else if (Mathf.Abs(totalStrongSpellMagnitude + totalWeakSpellMagnitude) > 0.0001f)
                {
                    currentWeakValue = totalWeakSpellMagnitude / (totalWeakSpellMagnitude + totalStrongSpellMagnitude);
                    currentStrongValue = totalStrongSpellMagnitude / (totalWeakSpellMagnitude + totalStrongSpellMagnitude);
                }
                else
                {
                    currentStrongValue = currentWeakValue = 0f;
                }
            }
            else
            {
                // Immunity marks the hit as fully strong, which later selects the immunity sound
                // and the zero display.
                currentWeakValue = 0f;
                currentStrongValue = 1f;
            }

            // NoKill leaves the entity at 1 health instead of killing it. On networked hits the
            // sender's healthAfter still overrides this.
            if (health <= 0f && data.NoKill)
            {
                health = 1f;
            }
        }

        // On a networked hit the locally computed health is replaced by the sender's result, so
        // every peer ends at the same value. The calculation above still runs for its effects and
        // for the weak/strong values that colour the numbers.
        if (network)
        {
            health = healthAfter;
        }

        // ====
        // If a status type was embedded in the message, handle it.
        // ====
        if (data.AdditionalStatus != StatusConditions.None && statusable != null)
        {
            // Each flag set in AdditionalStatus is added as its own status. A zero-valued member
            // never matches.
            foreach (StatusConditions cond in Enum.GetValues(typeof(StatusConditions)))
            {
                if ((data.AdditionalStatus & cond) != 0)
                {
                    statusable.AddStatus(cond);
                }
            }
        }

        // ====
        // Set up hit cooldown.
        // ====
        if (data.Mode == HitData.HitMode.Stream)
        {
            // Only stream hits start the hit cooldown. Other modes leave hitTimer unchanged.
            hitTimer = info.HitCooldownTime;
        }

        // ====
        // Apply pushback.
        // ====
        // Tell the knockback animation component to perform a knockback.
        if (OnAddVelocity != null && data.Pushback > 0f && info.Knockback)
        {
            Vector3 dif = this.transform.position - data.Position;
            Vector2 difDir = new Vector2(dif.x, dif.y);

            float mag = difDir.magnitude;
            if (mag > 0.01f)
            {
                // The velocity is 10 times Pushback, pointing away from the hit position in the XY
                // plane. For example, Pushback 2 gives speed 20. Distances under 0.01 are skipped
                // to avoid dividing by a near-zero length.
                OnAddVelocity(10f * difDir * data.Pushback / mag);
            }
        }

        // ====
        // Show the change in health, if any.
        // ====
        if (OnHealthChange != null)
        {
            // The change is truncated to an int, and the field oldHealth advances only when the
            // change is nonzero, so fractional damage accumulates. For example, oldHealth 100 and
            // health 99.6 give 0. A later hit to 98.8 gives 1. Positive means damage and negative
            // means healing.
            int change = (int)(this.oldHealth - health);

            if (change != 0)
            {
                OnHealthChange(change);

                this.oldHealth = health;

                DoPlaySounds(change == 0 && currentStrongValue > 0.9f);
            }
            else if (currentStrongValue > 0.9f)
            {
                OnHealthChange(0);

                DoPlaySounds(true);
            }
        }

        float returnDealt = 0f;
        bool endMethod    = false;

        // ====
        // Test for death
        // ====
        if (health <= 0f && !info.IsImmortal)
        {
            var res = modifier.OnDeathHook(attacker, data);

            if (res.mode != OnDeathModifierResultType.PreventDeath)
            {
                DeathInfo deathInfo = new DeathInfo(GibMode.Normal, data.DeathVariation, attacker, data);

                // NoGib takes precedence over ForceGib.
                if (data.NoGib)
                {
                    deathInfo.gibMode = GibMode.UnforceGib;
                }
                else if (data.ForceGib)
                {
                    deathInfo.gibMode = GibMode.ForceGib;
                }

                deathInfo.totalDamage = oldHealth2 - health;

                // This is the overkill as a fraction of max health. For example, health -50 with
                // max 200 gives 0.25.
                float myDeathPower = -health / realMaxHealth;

				if (OnCheckWillGib != null)
				{
					deathInfo.willGib = OnCheckWillGib(myDeathPower, deathInfo);
				}

                attModif.OnKilledEntityHook(
                    thisEntity.Entity, deathInfo);
                Services.LevelManager.LevelData.FireOnKilledEntityEvent(
                    -1, thisEntity.Entity, attacker, deathInfo);

                // Call the on-death delegate.
                if (OnDeath != null)
                {
                    OnDeath(myDeathPower, data.GibDirScale, deathInfo);
                }

                // Only a killing hit reports a dealt amount, which is the whole health before the
                // hit. All other hits return 0.
                returnDealt = oldHealth2;

                // Disable the health bar.
                ShowHealthBar(false);

                endMethod = true;
                Services.LevelManager.LevelData.FireOnDeathEvent(-1, thisEntity.Entity, attacker, data);
            }
            else
            {
                // Prevented deaths keep the entity alive at minHealth and continue to the pain and
                // knockdown handling below.
                health = res.minHealth;
            }
        }

        if (!endMethod)
        {
            // Get the amount dealt.
            float dealt = oldHealth2 - health;

            // Tell the knockdown component to perform a knockdown, if possible.
            if (data.HasKnockdown && OnKnockedDown != null && info.Knockdown)
            {
                OnKnockedDown();
            }
            else if ((dealt > 0f) && (OnPained != null) && info.Pain)
            {
                OnPained();
            }

            if (hitTimer > 0f)
            {
                enabled = true;
            }
        }

        // Refresh the health bar if this entity is the host.
        if (this.HealthBar != null)
        {
            this.HealthBar.SetHealth(HealthPercent, 1f);
        }

        // Do the remote procedure call.
        if (!network && Services.NetworkManager.NetworkInUse)
        {
            NetworkViewID id = NetworkEntity.GetIdForEntity(attacker);

            byte[] serializedData = HitData.SerializeHitData(data);

            sendHitRPC.Call(RPCMode.Others, oldHealth2, health, id, serializedData);
        }

        return new HitResult(HitResult.HitMode.Normal, returnDealt);
    }

    #endregion

    #region on monobehaviour

    private void OnDestroy()
    {
        if (numbers != null)
        {
            numbers.Stop();
        }
        if (normalHealthBar != null)
        {
            normalHealthBar.Kill();
        }
        if (brokenHealthBar != null)
        {
            brokenHealthBar.Kill();
        }
    }

    protected virtual void Awake()
    {
        PlaySounds = false;

        // The modifier falls back to the global one, so it is never null.
        statusable = GetComponent<StatusableBase>();
        thisEntity = GetComponent<BaseEntity>();
        modifier = GetComponent<EquipableBase>();
        if (modifier == null)
        {
            modifier = DefaultLogicModifier.Global;
        }

        sendHitRPC = new RpcWrapper<float, float, NetworkViewID, byte[]>(networkView, RPC_KillableBase_ReceiveHit);

        if (statusable != null)
        {
            // A statusable replaces the default damage processor and supplies shield handling.
            OnGetShield = statusable.GetShield;
            OnProcessDamage = statusable.ProcessDamage;
        }
    }

    private void Start()
    {
        SetupUi();
        // The component stays disabled until a hit timer starts, so FixedUpdate runs only while a
        // cooldown is counting.
        enabled = false;
    }

    private void FixedUpdate()
    {
        // Pausing freezes the cooldown.
        if (PauseableBehaviour.Paused)
        {
            return;
        }

        // ====
        // Count down the hit timer.
        // ====
        hitTimer -= Time.deltaTime;

        // Reset the hit timer and handle events
        if (hitTimer <= 0f)
        {
            enabled = false;

            // Shut down the invincibility effect.
            if (invincibilityEffect != null)
            {
                invincibilityEffect.StopEffect();
                invincibilityEffect = null;
            }
        }
    }
    
    #endregion
    
    #region private variables

    private KillableInfo info;
    
    private StatusableBase statusable;
    private BaseEntity thisEntity;
    private ILogicModifier modifier;

    private RpcWrapper<float, float, NetworkViewID, byte[]> sendHitRPC;

    /// <summary>
    /// These defaults hold until Info is assigned. Health 0 means hits are ignored as if the entity
    /// were dead.
    /// </summary>
    private float realMaxHealth = 10f;
    private float totalHealthScale = 1f;
    private float health = 0f;
    private float oldHealth = 0f;
    
    private float hitTimer = 0f;

    private float currentWeakValue = 0f;
    private float currentStrongValue = 0f;

    private OnProcessDamageFunc processDamage = DefaultDamageProcess;

    private NumberOwner numbers;

    private HealthBar normalHealthBar;
    private HealthBar brokenHealthBar;

    private IBaseEffect invincibilityEffect;

    #endregion
}
