using UnityEngine;

[System.Serializable]
public class EntityMatcher
{
    [SerializeField]
    private EntityType _entityType = EntityType.Enemy;
    [SerializeField]
    private EntitySubType _entitySubType = EntitySubType.Any;
    [SerializeField]
    private int _wizardIndex = -1;
    [SerializeField]
    private bool _any;
    [SerializeField]
    private bool _trueIfNull;
    [SerializeField]
    private WizardType _playerType;
    [SerializeField]
    private bool _invertCheck;
    [SerializeField]
    private ItemIdEnemy _specificEnemy;
    [SerializeField]
    private BaseEntity _specificEntity;

    public enum WizardType
    {
        Local,
        Any,
        Specific
    }

    public bool Match(IEntity entity)
    {
        if (_any)
        {
            return true;
        }

        if (entity == null)
        {
            return _trueIfNull;
        }
        
        if (_specificEntity != null)
        {
            return entity == _specificEntity.Entity;
        }
        
        if (_entityType == EntityType.Player)
        {
            if (entity.Type == EntityType.Player)
            {
                if (_playerType == WizardType.Any)
                {
                    return true;
                }

                if (_playerType == WizardType.Local)
                {
                    IWizard w = Services.GetLocalWizard();
                    if (w != null)
                    {
                        if (_invertCheck)
                        {
                            return entity != w.ActualEntity;
                        }
                        else
                        {
                            return entity == w.ActualEntity;
                        }
                    }
                    else return false;
                }
                else
                {
                    if (_wizardIndex < 0)
                    {
                        return true;
                    }
                    else
                    {
                        if (_invertCheck)
                        {
                            IWizard w = Services.GetWizard(_wizardIndex);
                            if (w != null)
                            {
                                return entity != w.ActualEntity;
                            }
                            else return true;
                        }
                        else
                        {
                            IWizard w = Services.GetWizard(_wizardIndex);
                            if (w != null)
                            {
                                return entity == w.ActualEntity;
                            }
                            else return false;
                        }
                    }
                }
            }
        }
        else if (_entityType == EntityType.Enemy)
        {
            if (entity.Type == EntityType.Enemy)
            {
                if (_specificEnemy == null)
                {
                    bool matches = _entitySubType == EntitySubType.Any || entity.SubType == _entitySubType;
                    return matches;
                }
                else
                {
                    EnemyBase enemy = (EnemyBase)entity;
                    return enemy.EnemyId == _specificEnemy;
                }
            }
        }
        else
        {
            return entity.Type == _entityType;
        }

        return false;
    }
}
