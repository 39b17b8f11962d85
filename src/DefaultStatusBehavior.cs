/*
 * Tracks the statuses active on one entity, spawning a visual effect per status and folding their
 * speed and stop flags into one speed multiplier and one freeze state. The constructor registers
 * GetStatus and StatusUpdated as the condition's OnGetStatus and OnUpdateStatus callbacks, and
 * LostStatus removes a status again. Each tracked status lives in an EffectHolder. The totals are
 * recomputed from the whole list when a speed-changing status is added or removed, and
 * OnFreezeChange and OnSpeedChange fire only when a total actually changes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that creates status effects based on the Status class
/// </summary>
public class DefaultStatusBehavior
{
    private IEntity entity;
    private List<EffectHolder> effects = new List<EffectHolder>();
    /// <summary>
    /// Product of the SpeedMultiplier of every tracked speed status, as last recomputed; it stays 1
    /// while IgnoreTimeScale is set or no such status is tracked.
    /// </summary>
    private float speedMultiplier = 1f;
    private StatusCondition statusCondition;
    /// <summary>
    /// True while any tracked status has WillStop set, as of the last recomputation.
    /// </summary>
    private bool willFreeze;

    public DefaultStatusBehavior(IEntity entity, StatusCondition status)
    {
        this.entity = entity;
        statusCondition = status;
        statusCondition.OnGetStatus = GetStatus;
        statusCondition.OnUpdateStatus = StatusUpdated;
    }


    public float SpeedMultiplier
    {
        get { return speedMultiplier; }
    }
    /// <summary>
    /// Called with true when a freeze begins and false when it ends; the returned bool is ignored
    /// here.
    /// </summary>
    public delegate bool StatusChangeFunc(bool frozen);
    public delegate void ValueChangeFunc();
    public StatusChangeFunc OnFreezeChange { get; set; }
    public ValueChangeFunc OnSpeedChange { get; set; }
    public bool IgnoreTimeScale { get; set; }

    private static void SendChange(ValueChangeFunc func)
    {
        if (func != null)
            func();
    }

    /// <summary>
    /// Multiplies the multipliers of all tracked speed statuses, e.g. 0.5 and 0.8 give 0.4.
    /// </summary>
    private float GetTotalSpeedChange()
    {
        if (IgnoreTimeScale)
            return 1f;
        float total = 1f;
        foreach (var effectInfo in effects)
        {
            Status holder = effectInfo.Status;
            if (holder.HasSpeed)
            {
                total *= holder.SpeedMultiplier;
            }
        }
        return total;
    }

    private bool GetTotalFreeze()
    {
        bool freeze = false;
        foreach (var effectInfo in effects)
        {
            freeze |= effectInfo.Status.WillStop;
        }
        return freeze;
    }
    
    /// <summary>
    /// Stops every spawned effect, then empties the list, so later LostStatus calls find nothing
    /// left to kill.
    /// </summary>
    public void Destroy()
    {
        for (int i = effects.Count - 1; i >= 0; i--)
            effects[i].Kill();
        effects.Clear();
    }

    public bool GetStatus(StatusHolder statusHolder)
    {
        Status status = statusHolder.Status;
        status.Enabled(entity);
        BaseEffect effectPrefab = status.Effect;

        // If another holder already shows this effect prefab, the status is not tracked again and
        // its speed or stop is left out of the totals, yet the call still reports success.
        if (effectPrefab)
            for (int i = effects.Count - 1; i >= 0; i--)
            {
                if (effects[i].BaseEffect == effectPrefab)
                    return true;
            }

        // A status with no effect, speed or stop is enabled on the entity but never tracked.
        if (effectPrefab || status.HasSpeed || status.WillStop)
        {
            effects.Add(new EffectHolder(effectPrefab, entity, statusHolder));

            // Totals are recomputed only when the new status changes speed. The freeze callback
            // fires with true only if this status also stops the entity and the combined freeze
            // state changed.
            if (status.HasSpeed && !IgnoreTimeScale)
            {
                float currSpeed = speedMultiplier;
                bool currFreeze = willFreeze;
                speedMultiplier = GetTotalSpeedChange();
                willFreeze = GetTotalFreeze();

                if (status.WillStop && currFreeze != willFreeze && OnFreezeChange != null)
                    OnFreezeChange(true);

                if (currSpeed != speedMultiplier && OnSpeedChange != null)
                    OnSpeedChange();
            }
        }

        return true;
    }

    /// <summary>
    /// Removes every holder for this status. It walks backwards so that RemoveAt does not skip the
    /// entry after a removed one.
    /// </summary>
    public bool LostStatus(Status status)
    {
        status.Disabled(entity);
        for (int i = effects.Count - 1; i >= 0; i--)
        {
            if (effects[i].Status == status)
            {
                Status effectStatus = effects[i].Status;

                effects[i].Kill();
                effects.RemoveAt(i);

                if (effectStatus.HasSpeed && !IgnoreTimeScale)
                {
                    float currSpeed = speedMultiplier;
                    bool currFreeze = willFreeze;
                    speedMultiplier = GetTotalSpeedChange();
                    willFreeze = GetTotalFreeze();

                    // Fires false only when freeze went from true to false, meaning the last
                    // stopping status is gone.
                    if (willFreeze != currFreeze && !willFreeze && OnFreezeChange != null)
                        OnFreezeChange(false);

                    if (currSpeed != speedMultiplier && OnSpeedChange != null)
                        OnSpeedChange();
                }
            }
        }

        return true;
    }

    public void StatusUpdated(Status status)
    {
        status.Update(entity);
    }

    /// <summary>
    /// Pushes each status's PercentDone to its spawned effect, if one exists.
    /// </summary>
    public void UpdateStatuses()
    {
        foreach (var effect in effects)
            effect.UpdatePercent();
    }


    /// <summary>
    /// Pairs a tracked status with the effect instance spawned for it. The instance is null when
    /// the status only changes speed or stop.
    /// </summary>
    private class EffectHolder
    {
        private BaseEffect effectBase;
        private IBaseEffect effect;
        private StatusHolder statusHolder;
        private Status status;

        public EffectHolder(BaseEffect effectPrefab, IEntity ent, StatusHolder statusHolder)
        {
            effectBase = effectPrefab;
            // The effect is created once, through the factory, from the entity's EffectData at its
            // current position.
            if (effectPrefab != null)
                effect = Services.Factory.CreateEffect(effectPrefab, ent.EffectData, ent.Position, 1f, null);
            else
                effect = null;
            this.statusHolder = statusHolder;
            status = statusHolder.Status;
        }

        public void Kill()
        {
            if (effect != null)
                effect.StopEffect();
        }

        public void UpdatePercent()
        {
            if (effect != null)
                effect.SetPercent(statusHolder.PercentDone);
        }

        public Status Status
        {
            get { return status; }
        }

        public BaseEffect BaseEffect
        {
            get { return effectBase; }
        }
        public IBaseEffect Effect
        {
            get { return effect; }
        }
    }

}
