/*
 * Status that hits its entity with fire each time Update runs. The constructor builds a fire
 * element from the inspector damage info and optional weakness modifiers, registers it with the
 * shared element list, and combines it once into a HitData in Status mode. Update then only moves
 * that HitData to the entity and applies it.
 */
using UnityEngine;

public class BurningStatus : Status
{
    #region Private Fields

    private HitData hit;

    #endregion

    public BurningStatus(StatusInfo info, ElementWeaknessInfo defMods = null) : base(info)
    {
        Element element = new Element(Elements.Fire, Elements.None, info.Damage, defMods, null);
        var data = Element.Combine(1.0f, element, DefaultLogicModifier.Global);

        Services.LogicData.Elements.RegisterElement(element);
        hit = new HitData(DefaultLogicModifier.Global, Vector3.zero, data, HitData.HitMode.Status, 0.0f);
    }

    public override void Update(IEntity ent)
    {
        // The position is refreshed on every call so the hit is applied where the entity currently
        // stands.
        hit.Position = ent.Position;
        ent.DoHit(null, hit);
    }

    [System.Serializable]
    public class StatusInfo : Status.Info
    {
        #region Unity Inspector Variables

        [SerializeField] private ElementInfo _fireDamage;

        #endregion

        #region Public Properties

        public ElementInfo Damage
        {
            get { return _fireDamage; }
        }

        #endregion

    }
}
