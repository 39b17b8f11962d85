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
				IEntity entity2 = entity.Entity;
				if (this._entity.Match(entity2))
				{
					IGrabbable grabbable = entity2.Grabbable;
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
