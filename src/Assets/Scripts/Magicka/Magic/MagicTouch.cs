/*
 * Spawns a timed strike at a point. Create instantiates a prefab, optionally prepares damage and
 * registers the touch in a shared active list. Each fixed update advances a timer that starts
 * negative by the delay; it plays a summon effect when the timer passes zero. When the timer
 * reaches the end time it deals area damage, plays a strike effect and destroys itself. A static
 * set of already-hit entities is shared by all active touches, so an entity is damaged at most
 * once until the last touch is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MagicTouch : PauseableUpdateBehaviour
{
    [SerializeField]
    private float _damageTraceRadius = 0.5f;

    [SerializeField]
    private Elements _hitTypeIfImmune = Elements.Piercing;
    [SerializeField]
    private float _damageIfImmune = 2000f;

    [SerializeField]
    private BaseQuickEffect _summonEffect;
    [SerializeField]
    private BaseQuickEffect _strikeEffect;

    private HitData baseHit;
    private HitData immuneHit;
    private float timer;
    private float endTime;
    private bool hasSummoned;

    private bool isHarmless;

    private static List<MagicTouch> activeTouches = new List<MagicTouch>();
    private static List<IEntity> hitEntities = new List<IEntity>();

    public static bool TouchesActive
    {
        get
        {
            return activeTouches.Count > 0;
        }
    }

    public static MagicTouch Create(MagicTouch prefab, Vector3 position, float time, float timeOff, ILogicModifier modifier, int attackId, byte attackIdVar, bool harmless)
    {
        MagicTouch touch = (MagicTouch)UnityEngine.Object.Instantiate(prefab);
        touch.transform.position = position;
        if (!harmless)
        {
            touch.SetupDamage(modifier, attackId, attackIdVar);
        }
        // Example: time 1 and timeOff 0.5 start the timer at -0.5, so the summon effect appears
        // after 0.5 s and the strike after 1.5 s.
        touch.timer = -timeOff;
        touch.endTime = time;
        activeTouches.Add(touch);
        return touch;
    }

    protected override void Awake()
    {
        base.Awake();
        // Awake runs inside Instantiate, before Create calls SetupDamage, so a touch stays
        // harmless unless SetupDamage clears this flag.
        isHarmless = true;
    }

    protected override void OnDestroy()
    {
        activeTouches.Remove(this);
        // Clearing only when no touch remains keeps an entity hit by one touch from being hit
        // again by another that is still pending.
        if (activeTouches.Count == 0)
        {
            hitEntities.Clear();
        }
        base.OnDestroy();
    }

    private void SetupDamage(ILogicModifier modifier, int attackId, byte attackIdVar)
    {
        HitData.HitOptions options = new HitData.HitOptions(false, 0, false);
        options.attackId = attackId;
        options.attackIdVar = attackIdVar;
        Element elementForType = Services.LogicData.Elements.GetElementForType(Elements.Half);
        baseHit = new HitData(modifier, base.transform.position, Element.Combine(1f, elementForType, modifier), HitData.HitMode.Normal, 0f, options);
        elementForType = Services.LogicData.Elements.GetElementForType(_hitTypeIfImmune);
        // The scale divides the wanted damage by the element's base damage; with the default 2000
        // and a base damage of 100 the factor is 20.
        immuneHit = new HitData(modifier, base.transform.position, Element.Combine(_damageIfImmune / elementForType.BaseDamage, elementForType, modifier), HitData.HitMode.Normal, 0f, null);
        isHarmless = false;
    }

    private bool HitEntity(IEntity entity, HitData data)
    {
        if (hitEntities.Contains(entity))
        {
            return false;
        }
        hitEntities.Add(entity);
        // Immune targets get the fallback hit instead; the return is true unless the hit result is
        // Ignored.
        if (entity.IsImmune(data.ElementType))
        {
            return entity.DoHit(null, immuneHit).Mode != HitResult.HitMode.Ignored;
        }
        return entity.DoHit(null, data).Mode != HitResult.HitMode.Ignored;
    }

    private void DoDamage()
    {
        Vector3 position = base.transform.position;
        MagicUtility.TraceAreaLevelCollider(_damageTraceRadius, position, baseHit, HitEntity);
    }

    protected override void DoFixedUpdate()
    {
        this.timer += Time.deltaTime;
        if (this.timer >= 0f && !this.hasSummoned)
        {
            this.hasSummoned = true;
            Services.Factory.CreateQuickEffect(this._summonEffect, base.transform.position, 1f, null);
        }
        if (this.timer >= this.endTime)
        {
            if (!this.isHarmless)
            {
                this.DoDamage();
            }
            Services.Factory.CreateQuickEffect(this._strikeEffect, base.transform.position, 1f, null);
            UnityEngine.Object.Destroy(base.gameObject);
            return;
        }
    }
}
