/*
 * Implements a timed weather object that, unless started as harmless, hits each entity from
 * BaseEntity.AllEntities at a fixed interval until its lifetime runs out. StartWeather must run
 * before the fixed updates: it places the object, resets both timers, spawns the visual effect and
 * builds the shared HitData once. DoFixedUpdate counts the timers down and reuses that HitData for
 * every pulse, and OnDestroy stops the effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DamageWeather : MagicWeatherObject
{
    [Serializable]
    public class AttackData
    {
        [SerializeField]
        private Elements _element;
        [SerializeField]
        private float _damage = 10.0f;

        public Elements Element { get { return _element; } }
        public float Damage { get { return _damage; } }
    }

    [SerializeField]
    private AttackData[] _elementDamage;
    [SerializeField]
    private BaseEffect _weatherEffect;
    [SerializeField]
    private float _hitTime = 0.25f;

    private HitData hitData;
    private float timer;
    private float hitTimer;

    private IBaseEffect weatherEffect;
    private bool harmless;

    /// <summary>
    /// Each configured entry's damage is divided by its element's BaseDamage, so 10 damage on an
    /// element with BaseDamage 5 gives a factor of 2. With no entries, a single Physical element
    /// with factor 0 is combined instead.
    /// </summary>
    private List<QuickElement> GetElements(ILogicModifier modifier)
    {
        if (_elementDamage.Length == 0)
        {
            Element element = Services.LogicData.Elements.GetElementForType(Elements.Physical);
            return Element.Combine(0, element, modifier);
        }
        List<Element> elements = new List<Element>(_elementDamage.Length);
        List<float> damage = new List<float>(_elementDamage.Length);
        ElementOwner owner = Services.LogicData.Elements;
        foreach (AttackData data in _elementDamage)
        {
            Element element = owner.GetElementForType(data.Element);
            elements.Add(element);
            damage.Add(data.Damage / element.BaseDamage);
        }
        return Element.Combine(damage, elements, modifier);
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        if (weatherEffect != null)
            weatherEffect.StopEffect();
        base.OnDestroy();
    }

    protected override void OnKilled()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    public override void StartWeather(Vector3 pos, float lastingTime, int attackId, byte attackIdVar, bool harmless)
    {
        this.harmless = harmless;

        transform.position = pos;
        // timer covers the whole lifetime and hitTimer the gap between pulses, so the first pulse
        // lands one _hitTime after the start.
        timer = lastingTime;
        hitTimer = _hitTime;
        weatherEffect = Services.Factory.CreateEffect(_weatherEffect, new BaseEffectParams() { owner = gameObject }, pos, 1.0f, null);

        HitData.HitOptions options = new HitData.HitOptions(false, 0, false);
        options.knockdown = true;
        options.attackId = attackId;
        options.attackIdVar = attackIdVar;
        
        // Built once here; every later pulse reuses these elements and this HitData.
        List<QuickElement> elements = GetElements(DefaultLogicModifier.Global);
        hitData = new HitData(DefaultLogicModifier.Global, Vector3.zero, elements, HitData.HitMode.Normal, -1, null);
    }

    protected override void DoFixedUpdate()
    {
        if (!harmless)
        {
            // Both timers advance only in this branch, so while harmless neither the pulses nor
            // the lifetime expiry happen here.
            timer -= Time.deltaTime;
            hitTimer -= Time.deltaTime;
            if (hitTimer <= 0.0f)
            {
                foreach (BaseEntity entity in BaseEntity.AllEntities())
                {
                    entity.Entity.DoHit(null, hitData);
                }
                // Reset to the full interval rather than adding to it, so any overshoot below zero
                // is dropped.
                hitTimer = _hitTime;
            }
            if (timer <= 0.0f)
                DoDestroy();
        }
    }
}
