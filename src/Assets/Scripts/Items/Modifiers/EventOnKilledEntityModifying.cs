/*
 * Forwards every kill reported to this hook to the level data as an event with the configured id,
 * together with the entity stored by Enable, which must run first.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/On killed entity event")]
public class EventOnKilledEntityModifying : OnKilledEntityHookable
{
    [SerializeField]
    private int _eventId = 0x28;

    private IEntity entity;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.entity = entity;
        return 0.0f;
    }

    public override void Fire(IEntity dead, KillableBase.DeathInfo deathInfo)
    {
        Services.LevelManager.LevelData.FireOnKilledEntityEvent(_eventId, entity, dead, deathInfo);
    }
}
