/*
 * When the hook fires for a loaded element whose type is in the configured set, this modifier hits
 * its own entity. Enable builds one HitData up front, and Fire reuses it each time.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("iMagicka/Items/Modifiers/Element load damage")]
public class LoadElementDamageModifying : LoadElementHookable
{
    [SerializeField]
    private Elements[] _elements;
    [SerializeField]
    private Elements _damageElement = Elements.Physical;
    [SerializeField]
    private float _damage = 1f;
    private Elements elementMask;
    private IEntity entity;
    private HitData hitData;

    public override float Enable(IEntity entity, float multiplier)
    {
        Element elementForType = Services.LogicData.Elements.GetElementForType(this._damageElement);
        // The amount given to Element.Combine is the multiplier times the damage divided by the
        // element's base damage. For example, multiplier 1.5, damage 2 and base damage 10 give
        // 0.3.
        List<QuickElement> elements = Element.Combine(multiplier * this._damage / elementForType.BaseDamage, elementForType, (ILogicModifier)DefaultLogicModifier.Global);
        this.hitData = new HitData(DefaultLogicModifier.Global, UnityEngine.Vector3.zero, elements, HitData.HitMode.Spell, 0.0f, (HitData.HitOptions)null);
        this.elementMask = Elements.None;
        // If _elements is empty, the mask stays None and Fire never hits.
        foreach (Elements elements1 in this._elements)
            this.elementMask |= elements1;
        this.entity = entity;
        return 0.0f;
    }

    public override void Fire(Element element, ElementLoadMode mode, Elements opposing)
    {
        // The element matches if its type shares any flag with the mask.
        if ((element.ElementType & this.elementMask) == Elements.None)
            return;
        // The shared HitData is moved to the entity's current position before each hit, and no
        // attacker is passed.
        this.hitData.Position = (UnityEngine.Vector3)this.entity.Position;
        this.entity.DoHit((IEntity)null, this.hitData);
    }
}
