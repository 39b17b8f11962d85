using System;
using UnityEngine;

/// <summary>
/// The effects shown when an entity is hit: one per element of the hit, and the one while it can't be hit again.
/// </summary>
public class HitEffectData : ScriptableObject
{
    [Serializable]
    public class ElementEffect
    {
        [SerializeField]
        private Elements _element;

        [SerializeField]
        private BaseQuickEffect _effect;

        public Elements Element
        {
            get { return _element; }
        }

        public BaseQuickEffect Effect
        {
            get { return _effect; }
        }
    }

    [SerializeField]
    private ElementEffect[] _elementEffects = new ElementEffect[0];

    [SerializeField]
    private BaseEffect _invincibilityEffect;

    public BaseEffect InvincibilityEffect
    {
        get { return _invincibilityEffect; }
    }

    /// <summary>Shows at the position the effect of each element the hit has.</summary>
    public void CreateHitEffects(Elements elements, Vector3 position)
    {
        foreach (ElementEffect e in _elementEffects)
        {
            if (e != null && e.Effect != null && (e.Element & elements) != 0)
            {
                Services.Factory.CreateQuickEffect(e.Effect, position);
            }
        }
    }
}
