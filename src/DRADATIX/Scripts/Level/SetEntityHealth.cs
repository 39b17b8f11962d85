/*
 * An action that, when its listener fires, sets the health of every entity matching _entity to a
 * fixed value, then optionally destroys itself. DoSetEntityHealthAction scans all entities, and
 * SetHealth applies the value through each entity's KillableBase component.
 */
using System;
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Actions/Set entity health")]
public class SetEntityHealthAction : MonoBehaviour
{
	[SerializeField]
	private LevelEventListenerBase _listener;
	[SerializeField]
	private EntityMatcher _entity;
	[SerializeField]
	private float _health;
	[SerializeField]
	private bool _destroyWhenDone = true;

	private void Awake()
	{
		if (null != this._listener)
		{
			this._listener.OnFire += new LevelEventListenerBase.FireFunc(this.DoSetEntityHealthAction);
		}
	}

	private void OnDestroy()
	{
		if (null != this._listener)
		{
			this._listener.OnFire -= new LevelEventListenerBase.FireFunc(this.DoSetEntityHealthAction);
		}
	}

	private void SetHealth(BaseEntity entity)
	{
		KillableBase component = entity.GetComponent<KillableBase>();
		// Matched entities that have no KillableBase component are skipped without error.
		if (null != component)
		{
			component.SetHealth(this._health);
		}
	}

	private void DoSetEntityHealthAction()
	{
		foreach (BaseEntity entity in BaseEntity.AllEntities())
		{
			if (this._entity.Match(entity.Entity))
			{
				this.SetHealth(entity);
			}
		}
		if (this._destroyWhenDone)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
