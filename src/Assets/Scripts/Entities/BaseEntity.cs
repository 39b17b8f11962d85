using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The handle of an entity's GameObject: finds the IEntity component beside it and keeps every living one in a
/// registry, so level logic, magics and familiars can find entities.
/// </summary>
[AddComponentMenu("iMagicka/Entity components/Base entity")]
public class BaseEntity : MonoBehaviour
{
    public delegate void EntityCreatedFunc(IEntity entity);

    /// <summary>Fired when an entity has been set up (its Start).</summary>
    public static event EntityCreatedFunc OnEntityCreated;

    private static List<BaseEntity> allEntities = new List<BaseEntity>();

    private IEntity entity;

    public IEntity Entity
    {
        get
        {
            if (entity == null)
            {
                entity = FindEntity();
            }
            return entity;
        }
    }

    /// <summary>All entities there are now (a copy: creating or destroying entities while going through it is safe).</summary>
    public static IEnumerable<BaseEntity> AllEntities()
    {
        allEntities.RemoveAll(e => e == null);
        return allEntities.ToArray();
    }

    /// <summary>The first entity the matcher accepts, or null.</summary>
    public static IEntity GetEntity(EntityMatcher matcher)
    {
        foreach (BaseEntity e in AllEntities())
        {
            if (e.Entity != null && matcher.Match(e.Entity))
            {
                return e.Entity;
            }
        }
        return null;
    }

    /// <summary>The living entity of the type nearest to the position, or null.</summary>
    public static BaseEntity GetClosestOfType(Vector3 position, EntityType type)
    {
        BaseEntity closest = null;
        float closestDistance = float.MaxValue;
        foreach (BaseEntity e in AllEntities())
        {
            IEntity ent = e.Entity;
            if (ent == null || ent.Type != type || ent.IsDead)
            {
                continue;
            }
            float d = WorldPosition.DistanceSquared(ent.Position, position);
            if (d < closestDistance)
            {
                closestDistance = d;
                closest = e;
            }
        }
        return closest;
    }

    private IEntity FindEntity()
    {
        foreach (Component c in GetComponents<Component>())
        {
            IEntity e = c as IEntity;
            if (e != null)
            {
                return e;
            }
        }
        return null;
    }

    protected virtual void Awake()
    {
        allEntities.Add(this);
    }

    protected virtual void Start()
    {
        if (OnEntityCreated != null && Entity != null)
        {
            OnEntityCreated(Entity);
        }
    }

    protected virtual void OnDestroy()
    {
        allEntities.Remove(this);
    }
}
