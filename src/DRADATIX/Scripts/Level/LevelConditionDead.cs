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
			int num = 0;
			foreach (BaseEntity entity in BaseEntity.AllEntities())
			{
				IEntity entity2 = entity.Entity;
				if (this._entity.Match(entity2) && entity2.IsDead)
				{
					num++;
					if (num >= this._minMatches)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
