/*
 * Two linked statuses. HalvedStatus scales an entity's maximum health by HealthScale (0.5 by
 * default, which halves it) while enabled and sets the scale back to 1 when disabled. When a Half
 * element arrives, Transform returns the DangerHalvedStatus built in the constructor. That status
 * hits the entity on each Update with an absolute Half element whose damage is TargetHealth, and
 * also sets the scale back to 1 when disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class DangerHalvedStatus : Status
{
    #region Private Fields

    private HalvedStatus.StatusInfo info;
    private HitData hitData;

    #endregion

    public DangerHalvedStatus(HalvedStatus.StatusInfo info) : base(info)
    {
        // The element info is built in code, so its damage comes from the halved status's
        // TargetHealth rather than from inspector element data.
        ElementInfo elementInfo = new ElementInfo();
        elementInfo.Damage = info.TargetHealth;

        Element element = new Element(Elements.Half, Elements.None, elementInfo, null, null);
        List<QuickElement> data = Element.Combine(1.0f, element, DefaultLogicModifier.Global);

        Services.LogicData.Elements.RegisterElement(element);
        hitData = new HitData(DefaultLogicModifier.Global, Vector3.zero, data, HitData.HitMode.Absolute, 0.0f);
    }

    public override void Disabled(IEntity entity)
    {
        entity.ScaleMaxHealth(1.0f);
    }

    public override void Update(IEntity ent)
    {
        hitData.Position = ent.Position;
        ent.DoHit(null, hitData);
    }
}

public class HalvedStatus : Status
{
    #region Private Fields

    private StatusInfo info;
    private DangerHalvedStatus dangerStatus;

    #endregion

    public HalvedStatus(StatusInfo info) : base(info)
    {
        this.info = info;
        // Created once here, so every Half transform returns the same instance.
        dangerStatus = new DangerHalvedStatus(info);
    }

    public override void Enabled(IEntity entity)
    {
        entity.ScaleMaxHealth(info.HealthScale);
    }

    public override void Disabled(IEntity entity)
    {
        entity.ScaleMaxHealth(1.0f);
    }

    public override Status Transform(QuickElement element)
    {
        switch (element.ElementType)
        {
            case Elements.Half:
                return dangerStatus;
        }

        return null;
    }

    [System.Serializable]
    public class StatusInfo : Status.Info
    {
        #region Unity Inspector Variables

        [SerializeField] private float _targetHealth;
        [SerializeField] private float _healthScale = 0.5f;

        #endregion

        #region Public Properties

        public float HealthScale
        {
            get { return _healthScale; }
        }

        public float TargetHealth
        {
            get { return _targetHealth; }
        }

        #endregion
    }
}
