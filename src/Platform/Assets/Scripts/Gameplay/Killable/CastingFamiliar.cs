using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A familiar that cast something
/// </summary>
/// @ingroup Gameplay
public class CastingFamiliar : FlyingFamiliar
{
	/// <summary>
	/// Telts us how we should cast
	/// </summary>
	public enum CastMode
	{
		OwnerHealth,
		OwnerHealthOrWeakEnemy,
		CloseEnemy
	}

	/// <summary>
	/// Tells us where to cast
	/// </summary>
	public enum TargetMode
	{
		Owner,
		ClosestEnemy,
		Random
	}

	#region Designer properties
	/// <summary>
	/// Seconds between fireballs.
	/// </summary>
	[SerializeField]
	private float _fireTime = 2f;
	
	/// <summary>
	/// The cast mode
	/// </summary>
	[SerializeField]
	private CastMode _castMode = CastMode.OwnerHealth;
	
	/// <summary>
	/// Owner health percentage below which we should cast
	/// </summary>
	[SerializeField]
	private float _castVar = 0f;
	
	/// <summary>
	/// Designates the enemy weakness that we should be aware off
	/// </summary>
	[SerializeField]
	private Elements _weakEnemyElement = Elements.Cold;
	
	/// <summary>
	/// Where to cast
	/// </summary>
	[SerializeField]
	private TargetMode _castTarget = TargetMode.Owner;

	/// <summary>
	/// Casts a magic
	/// </summary>
	[SerializeField]
	private IMagicInfo _magic;
	
	/// <summary>
	/// Casts a magic
	/// </summary>
	[SerializeField]
	private Elements[] _elements;

	/// <summary>
	/// Casts a magic for offense
	/// </summary>
	[SerializeField]
	private IMagicInfo _offenseMagic;

	/// <summary>
	/// Casts an offense magic
	/// </summary>
	[SerializeField]
	private Elements[] _offenseElements;			// Only used in case of a close enemy

	/// <summary>
	/// Distance at which the familiar will cast the offensive spell on an enemy
	/// </summary>
	[SerializeField]
	private float _castDist = 0.5f;
	#endregion

	#region Implementations
	private float fireTimer;
	private IEntity targetEnt;			// Used in case of close enemy
	private GameObject targetEntRef;	// Used in case of close enemy
	#endregion

	#region Abstract implementations
	/// <summary>
	/// Attach overriden
	/// </summary>
	public override void Attach(Transform trans)
	{
		base.Attach(trans);
	}

	protected override void Resurrected ()
	{
		base.Resurrected ();
	}
	#endregion

	#region Helper methods
	private Vector3 GetTarget()
	{
		// For close enemy we override this property
		if (targetEntRef != null)
			return (Vector3)targetEnt.Position;

		if (_castTarget == TargetMode.ClosestEnemy)
		{
			BaseEntity entity = BaseEntity.GetClosestOfType((Vector3)owner.Position, EntityType.Enemy);
			if (entity != null)
				return entity.transform.position;
		}
		else if (_castTarget == TargetMode.Random)
		{
			WorldPosition pos = owner.Position;
			pos.X += Random.Range(-7.5f, 7.5f);
			
			// Clamp vertically
			Rect r = Services.LevelManager.LevelBounds;
			float z = Random.Range(r.yMin, r.yMax);
			pos.Y = z;
			
			return (Vector3)pos;
		}
		// TargetMode.Owner or default
		return (Vector3)owner.Position;
	}

	private void DoFire(bool offense = false)
	{
		graphics.PlayAnimation(BaseGraphics.AnimationType.Quickcast, 0, null);

		ElementOwner elemMaster = Services.LogicData.Elements;
		List<Element> elements = offense ? elemMaster.GetElementsForTypes(_offenseElements) : elemMaster.GetElementsForTypes(_elements);
		Vector3 target = this.GetTarget();

		IMagic magic = offense ? Services.LogicData.Magics.GetMagicForInfo(_offenseMagic) : Services.LogicData.Magics.GetMagicForInfo(_magic);

        IEntity who = this.owner;
        if (this.targetEntRef != null && offense)
            who = this.targetEnt;

		IMagic.QuickInvokationData data = IMagic.MakeQuickInvokation(who, target, elements);
		data.attackIdVar = (int)HitData.AttackIdVars.Familiar;
		magic.QuickInvoke(data);
	}

	private bool ShouldFire
	{
		get
		{
			if (_castMode == CastMode.OwnerHealth || _castMode == CastMode.OwnerHealthOrWeakEnemy)
			{
				if (owner.CurrentHealthPercent < _castVar)
				{
					return true;
				}
			}
			return false;
		}
	}

	private IEntity GetNearestTargetEntity()
	{
		Vector3 myPos = transform.position;
		float minDist = 1e10f;
		IEntity result = null;
		foreach (BaseEntity b in BaseEntity.AllEntities())
		{
			IEntity e = b.Entity;
			if (e.Type == EntityType.Enemy)
			{
				if (_weakEnemyElement == Elements.None || e.IsWeak(_weakEnemyElement))
				{
					// Check distance
					Vector3 d = (Vector3)e.Position - myPos;
					float sqrDist = d.sqrMagnitude;
					if (sqrDist < minDist || result == null)
					{
						result = e;
						minDist = sqrDist;
					}
				}
			}
		}
		return result;
	}
	#endregion

	#region Overrides
	/// <summary>
	/// Fixed update overriden
	/// </summary>
	protected override void DoFixedUpdate()
	{
		// Do close enemy
        bool flyDone = false;
		if (_castMode == CastMode.OwnerHealthOrWeakEnemy || _castMode == CastMode.CloseEnemy)
		{
			if (targetEntRef != null)
			{
				// Fly to enemy
				WorldPosition p = targetEnt.Position;
                UpdateFlying((Vector3)p);

				if (fireTimer <= 0f)
				{
                    Vector3 d = (Vector3)p - this.transform.position;
                    if (d.sqrMagnitude < _castDist * _castDist)
                    {
                        // Fire
                        this.DoFire(true);
                        if (_castMode == CastMode.CloseEnemy)
                            this.DoFire(false);
                        fireTimer = _fireTime;
                        targetEntRef = null;
                    }
                }
                flyDone = true;
			}
			else if (fireTimer <= 0f)
			{
				// Find target
				IEntity e = GetNearestTargetEntity();
				if (e == null)
				{
					// Failed to find any enemies
					fireTimer = _fireTime;
				}
				else
				{
					// Store target
					targetEnt = e;
					targetEntRef = e.GameObject;
				}
			}
		}

		// Do fly
        if (!flyDone)
		    base.UpdateFlying();

		if (owner != null)
		{
			// Do the fire logic
			if (fireTimer <= 0f && this.ShouldFire)
			{
				// Reset timer
				fireTimer = _fireTime;
				DoFire(false);
			}

			fireTimer -= Time.deltaTime;
		}
	}
	#endregion
}
