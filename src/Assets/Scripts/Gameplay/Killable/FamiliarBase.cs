/*
 * Base component for familiar entities that implements IEntity by passing health, hits, magic
 * variables and element checks to sibling components found in Awake. Awake creates this familiar's
 * own graphics instance from the serialized prefab and hooks the killable's death and resurrection
 * callbacks: death gibs the graphics and disables the behaviour, while resurrection revives them,
 * re-enables it and calls the Resurrected hook. Enable stores the owner and subscribes to
 * encounter end, where a familiar at zero health is reset and revived.
 */
using UnityEngine;

/// <summary>
/// A base class for familars
/// </summary>
public abstract class FamiliarBase : PauseableUpdateBehaviour, IEntity
{
    /// <summary>
    /// The graphics prefab
    /// </summary>
	[SerializeField]
	private BaseGraphics _graphics;

	protected KillableBase killable;

	/// <summary>
	/// May be null; VariableForMagic then returns 0.
	/// </summary>
	private MagicVarsBase magicVars;

    /// <summary>
    /// May be null; IsImmune and IsWeak then return false.
    /// </summary>
    private StatusableBase statusable;

	/// <summary>
	/// Runtime instance made in Awake, separate from the _graphics prefab, and destroyed in
	/// OnDestroy.
	/// </summary>
	protected BaseGraphics graphics;

	protected IEntity owner;

    // Determines if it's activated in the current scene
    private bool activated;

    [SerializeField]
    private EntitySubType _subType = EntitySubType.Flying;

	#region Abstract methods
	/// <summary>
	/// To be overriden in the derived
	/// </summary>
	public abstract void Attach(Transform trans);
	#endregion

	#region Virtual methods
	/// <summary>
	/// Called when the familiar rises from the dead
	/// </summary>
	protected virtual void Resurrected()
	{
	
	}
	#endregion

	#region Methods
	/// <summary>
	/// The stored owner is what DoHit and TestHit compare attackers against to filter friendly
	/// hits.
	/// </summary>
	public void Enable(IEntity entity)
	{
		owner = entity;
		EncounterArea.OnEncounterEnd += OnEncounterEnd;
        activated = true;
	}

	public void Activate(bool active)
	{
        // Both are toggled because the graphics instance is its own object and is not affected by
        // disabling this behaviour.
        NGUITools.SetActive(graphics.gameObject, active);
		this.enabled = active;
	}
	#endregion

	#region Callbacks
	/// <summary>
	/// When we are killed
	/// </summary>
	private void OnDeath(float deathPower, Vector3 gibScale, KillableBase.DeathInfo deathInfo)
	{
		graphics.Kill(0, BaseGraphics.DeathMode.Gib);
		this.enabled = false;
	}

	private void OnResurrected()
	{
		graphics.Revive(null);
		this.enabled = true;
		Resurrected();
	}

	private void OnEncounterEnd()
	{
		// Only a familiar that died is restored; a living one keeps its current health.
		if (killable.Health <= 0f)
		{
			killable.ResetToDefault();
			graphics.Revive(null);
			this.enabled = true;
			Resurrected();
		}
	}
	#endregion

	#region Reserved methods
	/// <summary>
	/// Start up
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		killable = this.GetComponent<KillableBase>();
		magicVars = this.GetComponent<MagicVarsBase>();
        statusable = this.GetComponent<StatusableBase>();
		killable.OnDeath += OnDeath;
		// Plain assignment replaces any earlier handler, unlike the += used for OnDeath.
		killable.OnResurrected = OnResurrected;
		// Each familiar gets its own copy of the prefab, with Target set to this transform.
		graphics = (BaseGraphics)GameObject.Instantiate(_graphics);
		graphics.Target = this.transform;
	}

	protected override void OnDestroy()
	{
		if (graphics != null)
			GameObject.Destroy(graphics.gameObject);

		// Unsubscribes only if Enable subscribed earlier, tracked by activated.
		if (activated)
		{
			EncounterArea.OnEncounterEnd -= OnEncounterEnd;
			activated = false;
		}
		base.OnDestroy();
	}
	#endregion

	#region IDamageable methods
	public HitResult DoHit(IEntity attacker, HitData data)
	{
		// For example, an ordinary hit from the owner returns Ignored with 0, while a Reviving or
		// Spell hit from the owner still reaches the killable.
		if (attacker == owner && data.Mode != HitData.HitMode.Reviving && data.Mode != HitData.HitMode.Spell)
			return new HitResult(HitResult.HitMode.Ignored, 0f);
		return killable.DoHitLogic(attacker, data, false, 1f);
	}

	public HitResult TestHit(IEntity attacker, HitData data)
	{
		if (attacker == owner && data.Mode != HitData.HitMode.Reviving && data.Mode != HitData.HitMode.Spell)
			return new HitResult(HitResult.HitMode.Ignored, 0f);
		return killable.TestHitLogic(attacker, data);
	}
	#endregion

	#region IEntity methods
	public void Stop() { }

	public void UpdateEquips() { }

	public void ScaleMaxHealth(float scale)
	{
		killable.ScaleMaxHealth(scale);
	}

	public float VariableForMagic(MagicVariables magic)
	{
		if (magicVars != null)
			return magicVars.VariableForMagic(magic);
		return 0f;
	}

	public float CurrentHealth { get { return killable.Health; } }

	public float CurrentHealthPercent { get { return killable.HealthPercent; } }

	public bool IsImmune(Elements element)
	{
        if (statusable != null)
            return statusable.IsImmune(element);
        return false;
	}

	public bool IsWeak(Elements element)
	{
        if (statusable != null)
            return statusable.IsWeak(element);
        return false;
	}

    public EntityType Type { get { return EntityType.Familiar;} }

    public EntitySubType SubType { get { return this._subType; } }

    public WorldPosition Position { get { return (WorldPosition)transform.position; } }

    public void SetPosition(WorldPosition pos)
    {
        transform.position = (Vector3)pos;
    }

    public GameObject GameObject { get { return gameObject; } }

	public bool IsOnGround { get { return false; } }

	/// <summary>
	/// Uses the same health test as OnEncounterEnd, so zero or negative health counts as dead.
	/// </summary>
	public bool IsDead { get { return killable.Health <= 0f; } }

	public BaseEffectParams EffectData { get { return graphics.EffectData; } }

	public ICaster Caster { get { return null; } }

	public IGrabbable Grabbable { get { return null; } }

	public NetworkEntity NetworkEntity { get { return null; } }

    public ILogicModifier LogicModifier { get { return DefaultLogicModifier.Global; } }

    public BaseGraphics Graphics { get { return this.graphics; } }
	#endregion
}
