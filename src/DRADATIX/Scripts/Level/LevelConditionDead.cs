/*
 * Counts entities that match the configured matcher and are dead, and reports true once that count
 * reaches the minimum, so the scan can stop early.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Conditions/Entity dead")]
public class LevelConditionDead : LevelEventConditionBase
{
	[SerializeField]
	private EntityMatcher _entity;
	[SerializeField]
	private int _minMatches = 1;

	protected override bool CheckIsTrue
	{
		get
		{
			int deadCount = 0;
			foreach (BaseEntity entity in BaseEntity.AllEntities())
			{
				IEntity candidate = entity.Entity;
				if (this._entity.Match(candidate) && candidate.IsDead)
				{
					deadCount++;
					// Only matching dead entities are counted, so even with _minMatches of zero or
					// less, at least one is needed.
					if (deadCount >= this._minMatches)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
