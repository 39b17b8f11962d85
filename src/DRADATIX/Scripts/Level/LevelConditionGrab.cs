/*
 * Reports true as soon as any entity that matches the configured matcher has a grabbable part that
 * is currently grabbed.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Conditions/Entity grabbed")]
public class LevelConditionGrab : LevelEventConditionBase
{
	[SerializeField]
	private EntityMatcher _entity;

	protected override bool CheckIsTrue
	{
		get
		{
			foreach (BaseEntity entity in BaseEntity.AllEntities())
			{
				IEntity candidate = entity.Entity;
				if (this._entity.Match(candidate))
				{
					IGrabbable grabbable = candidate.Grabbable;
					// Matching entities with no grabbable part give null and are skipped.
					if (grabbable != null && grabbable.IsGrabbed)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
