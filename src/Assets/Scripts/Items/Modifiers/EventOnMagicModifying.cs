/*
 * Forwards every magic cast reported to this hook to the level data as an event with the
 * configured id, together with the entity stored by Enable, which must run first.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Cast magic event")]
public class EventOnMagicModifying : CastMagicHookable
{
    [SerializeField]
    private int _eventId = 0xa;

    private IEntity entity;

    public override float Enable(IEntity entity, float multiplier)
    {
        this.entity = entity;
        return 0.0f;
    }

    public override void Fire(IMagicInfo magic, List<Element> elements)
    {
        Services.LevelManager.LevelData.FireOnMagicEvent(_eventId, entity, magic, elements);
    }
}
