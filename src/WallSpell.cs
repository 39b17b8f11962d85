/*
 * Defines a spell that, on the server or in single play, raises a fan of magic walls in front of
 * the caster. DoInvoke scales the element damage by the caster's modifiers, spaces wall positions
 * on an arc at CastDist toward the aimed point, takes the prefab and visual effects from SpellInfo
 * and spawns one wall per step through MagicWall.MakeWall. Effects come from a matching
 * CombinationEffect first, then from per-element wall effects, with the shield wall effect as the
 * fallback. On other peers only the caster's QuickCast call runs.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class WallSpell : IMagic
{
    [Serializable]
    public class SpellInfo
    {
        [SerializeField]
        private int _castMode;
        [SerializeField]
        private float _baseDamage = 1;
        [SerializeField]
        private MagicWall _baseWall;
        [SerializeField]
        private MagicWall _solidWall;
        [SerializeField]
        private int _numWalls = 4;
        [SerializeField]
        private float _triggerRadius = 0.5f;
        [SerializeField]
        private float _spreadAngle = 75;
        [SerializeField]
        private float _castDist = 2.5f;
        [SerializeField]
        private CombinationEffect[] _effectCombiners = new CombinationEffect[0];

        public float BaseDamage { get { return _baseDamage; } }
        public int NumWalls { get { return _numWalls; } }
        public float TriggerRadius { get { return _triggerRadius; } }
        public float SpreadAngle { get { return _spreadAngle; } }
        public float CastDist { get { return _castDist; } }
        public int CastMode { get { return _castMode; } }
        public MagicWall BaseWall { get { return _baseWall; } }
        public MagicWall SolidWall { get { return _solidWall; } }
        public CombinationEffect[] GetEffectCombiners()
        {
            return _effectCombiners;
        }

        /// <summary>
        /// Shield elements have no wall effect of their own; other elements use the Wall entry of
        /// their effect group, or none if the group is missing.
        /// </summary>
        private static BaseEffect GetBaseEffect(QuickElement element)
        {
            if (element.ElementType == Elements.Shield)
                return null;

            PrefabManager.EffectGroup effects = MagicUtility.GetEffectsForElement(element.ElementType);
            return effects != null ? effects.Wall : null;
        }

        /// <summary>
        /// The first combiner that matches and has an effect is returned alone. Otherwise each
        /// element adds its own effect, and if none do (e.g. a Shield-only cast) the shared shield
        /// wall effect is added, so the list is never empty.
        /// </summary>
        public List<BaseEffect> GetEffects(List<QuickElement> elements)
        {
            List<BaseEffect> effects = new List<BaseEffect>();
            foreach (CombinationEffect combiner in GetEffectCombiners())
            {
                if (combiner.Match(elements) && combiner.Effect != null)
                {
                    effects.Add(combiner.Effect);
                    return effects;
                }
            }
            foreach (QuickElement element in elements)
            {
                BaseEffect effect = GetBaseEffect(element);
                if (effect != null)
                    effects.Add(effect);
            }
            if (effects.Count == 0)
                effects.Add(Services.PrefabManager.ShieldWall);
            return effects;
        }
    }

    [Serializable]
    public class CombinationEffect
    {
        [SerializeField]
        private BaseEffect _effect;

        [SerializeField]
        private Elements[] _elements = new Elements[0];

        public BaseEffect Effect { get { return _effect; } }

        /// <summary>
        /// Matches when the counts are equal and each given element's type is in _elements;
        /// duplicates count each time, so [Fire, Fire] also matches a configured {Fire, Water}.
        /// </summary>
        public bool Match(List<QuickElement> elements)
        {
            if (_elements.Length == 0 || _elements.Length != elements.Count)
                return false;

            int count = 0;
            foreach (QuickElement element in elements)
            {
                if (_elements.Contains(element.ElementType))
                    count++;
            }

            return count == _elements.Length;
        }
    }

    private SpellInfo spellInfo;

    public WallSpell(IMagicInfo magicInfo, WallSpell.SpellInfo info)
        : base(magicInfo)
    {
        spellInfo = info;
    }

    public override bool CanSwitchElements { get { return false; } }
    public override InfoObject NameInfo { get { return null; } }

    public override IMagic.InvokationData DoInvoke(IEntity caster, Vector3 position, List<Element> elements, bool network, int magicId)
    {
        if (caster.Caster != null)
            caster.Caster.QuickCast(spellInfo.CastMode);

        if (Services.NetworkManager.IsServerOrSingle)
        {
            ILogicModifier modifier = caster.LogicModifier;
            // Base damage times the caster's damage modifier becomes the strength passed to the
            // combine step.
            List<QuickElement> finalElements = Element.Combine(spellInfo.BaseDamage * (float)modifier.MagicModifier(SpawnerObject,
                MagicModifierType.Damage, elements), elements, caster.LogicModifier);

            Vector3 start = caster.Position;
            // The aim direction is flattened to z = 0 and scaled to CastDist, and up is that
            // vector turned a quarter turn in the x/y plane.
            Vector3 right = position - caster.Position;
            right.z = 0.0f;
            right *= spellInfo.CastDist / right.magnitude;
            Vector3 up = new Vector3(right.y, -right.x, 0.0f);

            // Halving the y parts squashes the arc vertically, turning the circle into an ellipse
            // in world space.
            right.y *= 0.5f;
            up.y *= 0.5f;

            // angleOff is the full spread in radians and angleStep divides it among the walls.
            // Example: 4 walls and 75 degrees give steps of 1/3, placing walls at -37.5, -12.5,
            // 12.5 and 37.5 degrees around the aim direction.
            float angleOff = (Mathf.PI / 180.0f) * spellInfo.SpreadAngle;
            float angleStep = 1.0f / Mathf.Max(1, spellInfo.NumWalls - 1);

            // With one wall the spread is zeroed, so (0 - 0.5) * 0 puts it straight on the aim
            // line.
            if (spellInfo.NumWalls <= 1)
                angleOff = 0.0f;

            List<BaseEffect> effects = spellInfo.GetEffects(finalElements);
            MagicWall prefab = spellInfo.BaseWall;

            // Only a cast made of a single Shield element uses the solid wall prefab.
            if (finalElements.Count == 1)
            {
                if (finalElements[0].ElementType == Elements.Shield)
                    prefab = spellInfo.SolidWall;
            }

            // The duration modifier's value is passed straight to each wall as its duration.
            float duration = (float)modifier.MagicModifier(SpawnerObject, MagicModifierType.Duration, elements);

            for (int i = 0; i < spellInfo.NumWalls; i++)
            {
                float currentAngle = (angleStep * i - 0.5f) * angleOff;
                Vector3 wallPos = start + right * Mathf.Cos(currentAngle) + up * Mathf.Sin(currentAngle);

                MagicWall.MakeWall(prefab, (StatusConditions)modifier.MagicModifier(SpawnerObject, MagicModifierType.AddStatus, elements),
                    wallPos, spellInfo.TriggerRadius, duration, finalElements, effects, caster.NetworkEntity, SpawnerObject);
            }
        }

        // Returned on every peer, including those that spawned no walls.
        return new IMagic.InvokationData()
        {
            network = network,
            mode = MagicContinueMode.None
        };
    }
}
