/*
 * Condition that holds while at least one entity from BaseEntity.AllEntities matches both the
 * entity matcher and the status matcher; it scans them on each check and is false when none match.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Level/Conditions/Entity status")]
public class LevelConditionStatus : LevelEventConditionBase
{

    [SerializeField]
    private EntityMatcher _entity;
    [SerializeField]
    private StatusMatcher _status;

    protected override bool CheckIsTrue
    {
        get 
        {
            foreach (BaseEntity e in BaseEntity.AllEntities())
            {
                IEntity entity = e.Entity;
                if (_entity.Match(entity) && _status.Match(entity))
                    return true;
            }
            return false;
        }
    }
}
