/*
 * Lazily builds one shared Status object per condition from serialized player status data and
 * hands them out by condition. Because StatusCondition matches held statuses by instance,
 * re-adding a condition from here resets the existing holder's timer instead of adding a second
 * one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StatusOwner {
    [SerializeField]
    PlayerStatusData _statusData;

    Dictionary<StatusConditions, Status> statuses;

    private void SetupStatuses() {
        // Built once on first lookup, so the serialized data and the logic data service must be
        // ready by then.
        if (statuses != null) return;

        statuses = new Dictionary<StatusConditions, Status>( StatusConditionsComparer.Global );

        var burning = new BurningStatus(_statusData.Burn, Services.LogicData.Elements.DefaultModifiers);
        var frozen = new SimpleStatus(_statusData.Frozen);
        // The frozen instance passed into cold, wet and oiled is the same one stored under Frozen.
        var cold = new ColdStatus(_statusData.Cold, frozen);
        var wet = new WetStatus(_statusData.Wet, frozen);
        var electrified = new SimpleStatus(_statusData.Electrified);
        var halved = new HalvedStatus(_statusData.Halved);
        var oiled = new OiledStatus(_statusData.Oiled, burning, frozen);
        var immunity = new SimpleStatus(_statusData.Immunity);
        var star = new SimpleStatus(_statusData.Star);
        var haste = new SimpleStatus(_statusData.Haste);

        statuses.Add(StatusConditions.Burning, burning);
        statuses.Add(StatusConditions.Frozen, frozen);
        statuses.Add(StatusConditions.Cold, cold);
        statuses.Add(StatusConditions.Wet, wet);
        statuses.Add(StatusConditions.Electrified, electrified);
        statuses.Add(StatusConditions.Halved, halved);
        statuses.Add(StatusConditions.Oiled, oiled);
        statuses.Add(StatusConditions.Immunity, immunity);
        statuses.Add(StatusConditions.Star, star);
        statuses.Add(StatusConditions.Haste, haste);
    }

    public Status GetStatusForCondition(StatusConditions condition) {
        SetupStatuses();

        Status val;
        if (statuses.TryGetValue(condition, out val)) {
            return val;
        }
        // Conditions not registered above, including combined masks, give null; AddStatus treats
        // null as NoStatus.
        return null;
    }
}
