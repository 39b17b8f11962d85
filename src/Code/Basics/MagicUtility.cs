/*
 * Static helpers shared by spells: an element-to-effect-group lookup, physics traces that turn
 * colliders into entities, per-user ID allocation, and a weighted random target choice. Each trace
 * clears the shared TracedEntities set, then passes every collider through
 * DoGetEntityFromCollider, which climbs to the owning BaseEntity and drops entities already
 * reported. As a result a callback sees each entity at most once per trace. The callback decides
 * whether a hit counts, and each trace returns true if any call did. The ID helpers scan a block
 * of 1000 keys for the first one not yet used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static class MagicUtility
{
    #region Element Effects

    /// <summary>
    /// Any element without a branch here returns null, so callers such as BeamSpell check the
    /// result before using it.
    /// </summary>
    public static PrefabManager.EffectGroup GetEffectsForElement(Elements type)
    {
        if (type == Elements.Water)
        {
            return Services.PrefabManager.WaterEffects;
        }
        else if (type == Elements.Life)
        {
            return Services.PrefabManager.LifeEffects;
        }
        else if (type == Elements.Fire)
        {
            return Services.PrefabManager.FireEffects;
        }
        else if (type == Elements.Thunder)
        {
            return Services.PrefabManager.ThunderEffects;
        }
        else if (type == Elements.Cold)
        {
            return Services.PrefabManager.ColdEffects;
        }
        else if (type == Elements.Earth)
        {
            return Services.PrefabManager.EarthEffects;
        }
        else if (type == Elements.Steam)
        {
            return Services.PrefabManager.SteamEffects;
        }
        else if (type == Elements.Ice)
        {
            return Services.PrefabManager.IceEffects;
        }
        else if (type == Elements.Shield)
        {
            return Services.PrefabManager.ShieldEffects;
        }
        return null;
    }

    #endregion Element Effects

    #region Traces

    /// <summary>
    /// Entities already reported in the current trace; shared by all trace methods, each of which
    /// clears it before collecting.
    /// </summary>
    static HashSet<BaseEntity> TracedEntities = new HashSet<BaseEntity>();

    /// <summary>
    /// Called once per distinct entity a trace finds; returning true marks the hit as counted.
    /// </summary>
    public delegate bool OnHitEntityFunc(IEntity entity, HitData hitData);

    /// <summary>
    /// Finds the BaseEntity on the collider's object or its nearest parent that has one. Returns
    /// null if that entity was already recorded since the last clear, otherwise records and returns
    /// it, so a body with several colliders is reported once.
    /// </summary>
    static BaseEntity DoGetEntityFromCollider(Collider collider)
    {
        BaseEntity entity = collider.gameObject.GetComponent<BaseEntity>();
        if (entity == null)
        {
            Transform p = collider.transform.parent;
            while (p != null)
            {
                entity = p.GetComponent<BaseEntity>();
                if (entity == null)
                    p = p.parent;
                else
                    break;
            }
        }
        if (TracedEntities.Contains(entity))
            return null;
        TracedEntities.Add(entity);
        return entity;
    }

    /// <summary>
    /// Same parent walk as DoGetEntityFromCollider but without touching TracedEntities, so it gives
    /// the same entity on every call; null when nothing up the hierarchy has a BaseEntity.
    /// </summary>
    public static BaseEntity GetEntityFromCollider(Collider collider)
    {
        BaseEntity entity = collider.gameObject.GetComponent<BaseEntity>();
        if (entity == null)
        {
            Transform p = collider.transform.parent;
            while (p != null)
            {
                entity = p.GetComponent<BaseEntity>();
                if (entity == null)
                    p = p.parent;
                else
                    break;
            }
        }
        return entity;
    }

    /// <summary>
    /// Sweeps a sphere of this radius along the ray WorldPosition builds for it, up to distance
    /// 100, and passes each distinct entity to onHit.
    /// </summary>
    public static bool TraceArea(float radius, Vector3 pos, HitData hit, OnHitEntityFunc onHit)
    {
        TracedEntities.Clear();
        var c = Physics.SphereCastAll(((WorldPosition) pos).ToTraceRay(radius), radius, 100);
        var hitAnything = false;
        foreach (var collider in c)
        {
            var entity = DoGetEntityFromCollider(collider.collider);
            if (entity != null)
            {
                hitAnything |= onHit(entity.Entity, hit);
            }
        }
        return hitAnything;
    }
    /// <summary>
    /// Same as TraceArea, except the sweep only tests the layers in the fixed mask argument.
    /// </summary>
    public static bool TraceAreaLevelCollider(float radius, Vector3 pos, HitData hit, OnHitEntityFunc onHit)
    {
        var ray = ((WorldPosition) pos).ToTraceRay(radius);
        TracedEntities.Clear();
        var c = Physics.SphereCastAll(ray, radius, 100, 3145729);
        var hitAnything = false;
        foreach (var collider in c)
        {
            var entity = DoGetEntityFromCollider(collider.collider);
            if (entity != null)
            {
                hitAnything |= onHit(entity.Entity, hit);
            }
        }
        return hitAnything;
    }
    /// <summary>
    /// Takes colliders overlapping a sphere at pos, with no sweep, and passes each distinct entity
    /// to onHit.
    /// </summary>
    public static bool TracePoint(float radius, Vector3 pos, HitData hit, OnHitEntityFunc onHit)
    {
        TracedEntities.Clear();
        var c = Physics.OverlapSphere(pos, radius);
        var hitAnything = false;
        foreach (var collider in c)
        {
            var entity = DoGetEntityFromCollider(collider.collider);
            if (entity != null)
            {
                hitAnything |= onHit(entity.Entity, hit);
            }
        }
        return hitAnything;
    }
    /// <summary>
    /// Sweeps a sphere of the given width along the ray built with zero radius from point, with no
    /// distance limit; the line traces use it to catch entities at their start.
    /// </summary>
    public static bool RealTracePoint(float width, Vector3 point, HitData hit, OnHitEntityFunc onHit)
    {
        TracedEntities.Clear();
        var cols = Physics.SphereCastAll(((WorldPosition) point).ToTraceRay(0.0f), width);
        var hitAnything = false;
        foreach (var collider in cols)
        {
            var entity = DoGetEntityFromCollider(collider.collider);
            if (entity != null)
            {
                hitAnything |= onHit(entity.Entity, hit);
            }
        }
        return hitAnything;
    }
    /// <summary>
    /// Reports entities at the start point, then along the sphere swept from from to to.
    /// TracedEntities is not cleared between the two passes, so an entity found at the start is not
    /// reported again by the sweep.
    /// </summary>
    public static bool TraceLine(Vector3 from, Vector3 to, float width, HitData hit, OnHitEntityFunc onHit)
    {
        TracedEntities.Clear();
        bool hitAnything = RealTracePoint(width, from, hit, onHit);
        Vector3 dir = to - from;
        // Segment length: dir divided by it is the unit direction, and it is also the sweep
        // distance.
        float org = dir.magnitude;
        var c = Physics.SphereCastAll(from, width, dir / org, org);
        foreach (var collider in c)
        {
            var entity = DoGetEntityFromCollider(collider.collider);
            if (entity != null)
            {
                hitAnything |= onHit(entity.Entity, hit);
            }
        }
        return hitAnything;
    }
    /// <summary>
    /// Also pulls to back to the nearest accepted hit. Example: on a 10-long line, accepted hits at
    /// distances 5 and 2 leave to at the point 2 away.
    /// </summary>
    public static bool TraceLine(Vector3 from, ref Vector3 to, float width, HitData hit, OnHitEntityFunc onHit)
    {
        TracedEntities.Clear();
        bool hitAnything = RealTracePoint(width, from, hit, onHit);
        Vector3 dir = to - from;
        float max = dir.magnitude;
        float org = max;
        // An accepted hit at the start pins the end there; with max at zero no sweep hit can move
        // it, though onHit still runs for the rest.
        if (hitAnything)
        {
            to = from;
            max = 0;
        }
        // Sweeps the original length org, not max, so the whole line is still covered.
        var c = Physics.SphereCastAll(from, width, dir / org, org);

        foreach (var collider in c)
        {
            var entity = DoGetEntityFromCollider(collider.collider);
            if (entity != null)
            {
                if (onHit(entity.Entity, hit))
                {
                    // A hit only moves the end point when it is closer, because SphereCastAll
                    // results are not in distance order.
                    if (collider.distance < max)
                    {
                        max = collider.distance;
                        to = collider.point;
                    }
                    hitAnything = true;
                }
            }
        }
        return hitAnything;
    }

    /// <summary>
    /// Orders hits by ascending distance for Array.Sort.
    /// </summary>
    static int RayCastCompare(RaycastHit a, RaycastHit b)
    {
        return a.distance.CompareTo(b.distance);
    }

    /// <summary>
    /// Stops at the first entity onHit accepts. Start-point hits are checked first and set to to
    /// from; then sweep hits are checked nearest-first and set to to the hit point. Entities past
    /// the first accepted one never reach onHit. If nothing is accepted it returns false and leaves
    /// to unchanged.
    /// </summary>
    public static bool TraceLineSingle(Vector3 from, ref Vector3 to, float width, HitData hit, OnHitEntityFunc onHit)
    {
        TracedEntities.Clear();
        RaycastHit[] raycasts = Physics.SphereCastAll(((WorldPosition) from).ToTraceRay(0.0f), width);

        foreach (RaycastHit raycast in raycasts)
        {
            var entity = DoGetEntityFromCollider(raycast.collider);
            if (entity != null && onHit(entity.Entity, hit))
            {
                to = from;
                return true;
            }
        }

        Vector3 dir = to - from;
        float max = dir.magnitude;
        raycasts = Physics.SphereCastAll(from, width, dir / max, max);
        // Sorted nearest-first so the first accepted hit is also the closest.
        Array.Sort(raycasts, RayCastCompare);

        foreach (RaycastHit raycast in raycasts)
        {
            var entity = DoGetEntityFromCollider(raycast.collider);
            if (entity != null && onHit(entity.Entity, hit))
            {
                to = raycast.point;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Only asks whether any collider on the mask's layers touches the sphere; no entity lookup or
    /// callback.
    /// </summary>
    public static bool TriggerTrace(WorldPosition at, float radius)
    {
        return Physics.CheckSphere(at, radius, 2097153);
    }
    /// <summary>
    /// Returns the raw colliders on the same mask as TriggerTrace, without entity lookup or
    /// deduplication.
    /// </summary>
    public static Collider[] TriggerTraceColliders(WorldPosition at, float radius)
    {
        return Physics.OverlapSphere(at, radius, 2097153);
    }

    #endregion Traces

    #region Magic ID

    /// <summary>
    /// Returns the lowest free key in the local user's block, Index*1000 up to but not including
    /// Index*1000+1000; Index 2 gives 2000 to 2999. With no local user the block is 350000 to
    /// 399999. Logs an error and returns -1 when the block is full.
    /// </summary>
    public static int GetFreeStateId<T>(Dictionary<int, T> states)
    {
        NetworkUserId id = Services.NetworkManager.LocalUserId;
        int min = 350000;
        int max = 400000;
        if (id != null)
        {
            min = id.Index * 1000;
            max = min + 1000;
        }
        for (int i = min; i < max; ++i)
        {
            if (!states.ContainsKey(i))
                return i;
        }
        Debug.LogError("Too many magics of one kind are started");
        return -1;
    }

    public static void ClearState<T>(ref Dictionary<int, T> states, int id)
    {
        states.Remove(id);
    }

    /// <summary>
    /// Uses the block of whichever user slot, 0 to 3, has a NetworkId equal to the owner of
    /// entity's view ID; if several match, the last one wins. A null entity or no match falls back
    /// to 350000 to 399999. Returns -1 without logging when the block is full.
    /// </summary>
    public static int GetFreeMagicId<T>(Dictionary<int, T> ids, NetworkEntity entity)
    {
        NetworkViewID owner = NetworkViewID.unassigned;
        if (entity != null)
            owner = entity.Id;
        int min = 350000;
        int max = 400000;
        for (int p = 0; p < 4; ++p)
        {
            NetworkUserId id = Services.NetworkManager.GetUserId(p);
            if (id != null)
            {
                if (owner.owner == id.NetworkId)
                {
                    min = id.Index * 1000;
                    max = min + 1000;
                }
            }
        }
        for (int i = min; i < max; ++i)
        {
            if (!ids.ContainsKey(i))
                return i;
        }
        return -1;
    }
    public static void ClearMagicId<T>(Dictionary<int, T> ids, int id)
    {
        ids.Remove(id);
    }

    #endregion Magic ID

    #region Target

    /// <summary>
    /// One inspector-set candidate target, weighted by Priority in CalculateMagicTarget.
    /// </summary>
    [Serializable]
    public class TargetData
    {
        public enum TargetMode
        {
            Random,
            Entity
        }

        [SerializeField]
        TargetMode _mode;
        [SerializeField]
        EntityMatcher _target;
        [SerializeField]
        float _priority = 1.0f;

        public TargetMode Mode
        {
            get { return _mode; }
        }

        public float Priority
        {
            get { return _priority; }
        }

        public EntityMatcher Target
        {
            get { return _target; }
        }
    }

    /// <summary>
    /// Each try adds up to half the visible width, either way, to the previous try's X and picks
    /// any Y within the level bounds. It retries while the point is in a level hole, 21 tries at
    /// most, and returns the last point even if it is still in a hole.
    /// </summary>
    static WorldPosition GetRandomTargetInView()
    {
        Camera2D cam = Services.Camera;
        WorldPosition pos = Services.Camera.Position;
        int tries = 20;
        do
        {
            pos.X += UnityEngine.Random.Range(-0.5f, 0.5f)*cam.VisibleWidth;
            Rect b = Services.LevelManager.LevelBounds;
            pos.Y = UnityEngine.Random.Range(b.yMin, b.yMax);
        } while (LevelHole.IsInHole(pos) && tries-- > 0);
        return pos;
    }

    /// <summary>
    /// In Entity mode, returns the position of the first entity in AllEntities order that Target
    /// matches. Random mode, or no match, gives a random point in view.
    /// </summary>
    static WorldPosition GetRandomTarget(TargetData data)
    {
        if (data.Mode == TargetData.TargetMode.Entity)
        {
            foreach (var entity in BaseEntity.AllEntities())
            {
                if (data.Target.Match(entity.Entity))
                {
                    return entity.Entity.Position;
                }
            }
        }
        return GetRandomTargetInView();
    }
    #endregion

    #region calculations

    /// <summary>
    /// Picks one entry with chance proportional to its Priority. Example: priorities 1 and 3 total
    /// 4; a roll of 0.5 picks the first because the running sum 1 exceeds it, and a roll of 2 picks
    /// the second. Null or empty data, or a roll no running sum exceeds (all priorities zero, or a
    /// roll equal to the total), gives a random point in view.
    /// </summary>
    public static WorldPosition CalculateMagicTarget(TargetData[] data = null)
    {
        if (data == null || data.Length <= 0)
        {
            return GetRandomTargetInView();
        }
        float pr = 0;
        for (int i = 0; i < data.Length; ++i)
        {
            pr += data[i].Priority;
        }
        float val = UnityEngine.Random.Range(0, pr);
        float cur = 0;
        for (int i = 0; i < data.Length; ++i)
        {
            cur += data[i].Priority;
            if (cur > val)
            {
                return GetRandomTarget(data[i]);
            }
        }
        return GetRandomTargetInView();
    }

    #endregion calculations
}
