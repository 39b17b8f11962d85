/*
 * Status for a personal barrier whose look and defenses come from the elements it was cast with.
 * GetStatus ORs the element types into a key and reuses a cached ShieldedStatus for each key,
 * building a new one when the cached effect is null. The constructor takes its status info from
 * GetInfo, starts from a copy of the barrier effect, feeds the elements' shield colors into each
 * ColorRotationEffect inside it, and ORs the shield weaknesses, strengths and immunities of the
 * contributing elements. Plain Shield entries contribute only when Shield is the sole element.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class ShieldedStatus : Status
{
    #region Public Classes

    [System.Serializable]
    public class StatusInfo : Status.Info
    {
        #region Unity Inspector Variables

        [SerializeField] private Vector3 _effectOffset = new Vector3(0.0f, 0.2f, 0.0f);

        #endregion

        #region Public Properties

        public Vector3 EffectOffset
        {
            get { return _effectOffset; }
        }

        #endregion

    }

    #endregion

    #region Static Fields

    /// <summary>
    /// Cache shared by all instances, keyed by combined element flags through ElementsComparer; an
    /// entry is only removed when GetStatus replaces it.
    /// </summary>
    static Dictionary<Elements, ShieldedStatus> SaveStatuses = new Dictionary<Elements, ShieldedStatus>(ElementsComparer.Global);

    #endregion

    #region Private Fields

    private BaseEffect baseEffect;
    private Elements totalElement;

    #endregion

    public ShieldedStatus(List<QuickElement> damageData) : base(GetInfo(damageData))
    {
        // onlyShield decides whether plain Shield entries add colors and stats; when Shield is
        // mixed with Fire, for example, only Fire contributes.
        bool onlyShield = IsOnlyShield(damageData);
        totalElement = Elements.None;

        foreach (QuickElement q in damageData)
        {
            totalElement |= q.ElementType;
        }

        this.baseEffect = Services.PrefabManager.PersonalBarrierBase.DeepCopy();

        List<Color> colors = new List<Color>(damageData.Count);
        ElementOwner owner = Services.LogicData.Elements;

        foreach (QuickElement q in damageData)
        {
            // An element with base types adds one color per flag set in BaseTypes, looked up
            // through the element owner; Count and All are excluded from this scan.
            if (q.BaseType.BaseTypes != Elements.None)
            {
                Elements eles = q.BaseType.BaseTypes;

                foreach (Elements element in System.Enum.GetValues(typeof(Elements)))
                {
                    if (element != Elements.Count && element != Elements.All && (eles & element) != 0)
                    {
                        Element elem = owner.GetElementForType(element);
                        colors.Add(elem.ShieldColor);
                    }
                }
            }
            else if(onlyShield || q.ElementType != Elements.Shield)
            {
                colors.Add(q.BaseType.ShieldColor);
            }
        }

        PopulateEffectColors(baseEffect, colors);

        for(int i = 0; i < damageData.Count; i++)
        {
            if (damageData[i].ElementType != Elements.Shield || onlyShield)
            {
                StatusInfo info = damageData[i].BaseType.ShieldCastInfo;
                totalWeak |= info.Weak;
                totalStrong |= info.Strong;
                totalImmune |= info.Immune;
            }
        }
    }

    /// <summary>
    /// Recurses through compound effects and hands the same color list to each ColorRotationEffect
    /// it reaches; other effect types are left unchanged.
    /// </summary>
    private void PopulateEffectColors(BaseEffect effect, List<Color> colors)
    {
        if(effect is CompoundEffect)
        {
            CompoundEffect compound = (CompoundEffect)effect;

            foreach(BaseEffect subeffect in compound.GetBaseEffects())
            {
                PopulateEffectColors(subeffect, colors);
            }
        }
        else if(effect is ColorRotationEffect)
        {
            ColorRotationEffect rot = (ColorRotationEffect)effect;
            rot.SetColors(colors);
        }
    }

    /// <summary>
    /// Returns true for an empty list as well as for a list made only of Shield entries.
    /// </summary>
    private static bool IsOnlyShield(List<QuickElement> damageData)
    {
        foreach (QuickElement q in damageData)
        {
            if (q.ElementType != Elements.Shield)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Picks ShieldCastInfo from the first entry when every entry is Shield, and otherwise from the
    /// first non-Shield entry; an empty list reaches damageData[0] and throws.
    /// </summary>
    private static StatusInfo GetInfo(List<QuickElement> damageData)
    {
        bool onlyShield = IsOnlyShield(damageData);

        if (onlyShield)
        {
            // If the only elements are shield, use the shield 
            // element's status info

            return damageData[0].BaseType.ShieldCastInfo;
        }
        else
        {
            // Otherwise use the first non-shield element's status info

            foreach (QuickElement q in damageData)
            {
                if (q.ElementType != Elements.Shield)
                {
                    return q.BaseType.ShieldCastInfo;
                }
            }

            // Fall back to the first element's status info

            return damageData[0].BaseType.ShieldCastInfo;
        }
    }

    // Methods

    public static ShieldedStatus GetStatus(List<QuickElement> damageData)
    {
        // OR makes the key independent of order, so Shield then Fire and Fire then Shield both
        // give Shield|Fire and share one cached status.
        Elements key = Elements.None;

        foreach (QuickElement q in damageData)
        {
            key |= q.ElementType;
        }

        ShieldedStatus status;
        // A cached entry whose baseEffect has become null is removed and replaced by a freshly
        // built status.
        if (!SaveStatuses.TryGetValue(key, out status) || status.baseEffect == null)
        {
            if (status != null)
                SaveStatuses.Remove(key);

            status = new ShieldedStatus(damageData);
            SaveStatuses.Add(key, status);
        }

        return status;
    }

    public override BaseEffect Effect
    {
        get { return baseEffect; }
    }

    /// <summary>
    /// Returns true for any non-shield status, and for another shield only when its weak, strong or
    /// immune flags differ from this one's; a shield with identical flags returns false.
    /// </summary>
    public override bool CanOverride(Status other)
    {
        if (other is ShieldedStatus)
        {
            ShieldedStatus s = (ShieldedStatus)other;
            return this.totalImmune != s.totalImmune ||
                   this.totalStrong != s.totalStrong ||
                   this.totalWeak != s.totalWeak;
        }

        return true;
    }

    /// <summary>
    /// Stacking is always refused here, but DoStack still ORs the other status's flags into this
    /// one when it is called.
    /// </summary>
    public override bool CanStack(Status other)
    {
        return false;
    }

    public override void DoStack(Status other)
    {
        totalWeak |= other.Weak;
        totalStrong |= other.Strong;
        totalImmune |= other.Immune;
    }

    /// <summary>
    /// Matches when the matcher's elements share at least one flag with the elements this shield
    /// was cast with.
    /// </summary>
    public override bool MatchesStatus(StatusMatcher matcher)
    {
        if ((matcher.TotalElements & totalElement) != 0)
        {
            return true;
        }

        return false;
    }
}
