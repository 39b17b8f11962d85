/*
 * Component that exposes its inspector-set slam damage, slam explosion damage and knockdown flag
 * only through explicit IGrabSpellData members. Clip sampling, by time or by normalized time, is
 * forwarded to the Animation component that RequireComponent guarantees is present.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class WizardSpellData : MonoBehaviour, IAnimationControlledData, IGrabSpellData
{
    [SerializeField]
    private float _slamDamage;
    float IGrabSpellData.SlamDamage
    {
        get { return _slamDamage; }
    }
    [SerializeField]
    private float _slamExplosionDamage;
    float IGrabSpellData.SlamExplosionDamage
    {
        get { return _slamExplosionDamage; }
    }
    [SerializeField]
    private bool _slamKnockdown;
    bool IGrabSpellData.SlamKnockdown
    {
        get { return _slamKnockdown; }
    }

    void IAnimationControlledData.Sample(AnimationClip clip, float t)
    {
        animation.SampleAnimation(clip, t);
    }

    void IAnimationControlledData.SampleNormalized(AnimationClip clip, float normalizedT)
    {
        animation.SampleAnimationNormalized(clip, normalizedT);
    }

    public Animation Animation
    {
        get { return animation; }
    }
}
