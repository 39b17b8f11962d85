using UnityEngine;

[System.Serializable]
public class DeathMatcher
{
    [SerializeField]
    private AttackMatcher _attack;
    [SerializeField]
    private bool _useAttackMatch = true;
    [SerializeField]
    private float _minimumDamage;
    [SerializeField]
    private GibMode _gibMode;
    [SerializeField]
    private int _deathVariation;
    [SerializeField]
    private bool _useDeathVariation;

    public enum GibMode
    {
        DontCare,
        Gib,
        NoGib
    }

    public bool Matches(KillableBase.DeathInfo deathInfo)
    {
        if (_useAttackMatch)
        {
            if (!_attack.Matches(deathInfo.hitData))
            {
                return false;
            }
        }

        if (deathInfo.totalDamage < _minimumDamage)
        {
            return false;
        }

        if (_gibMode != GibMode.DontCare)
        {
            if (_gibMode == GibMode.Gib && !deathInfo.willGib)
            {
                return false;
            }

            if (_gibMode == GibMode.NoGib && deathInfo.willGib)
            {
                return false;
            }
        }

        if (_useDeathVariation)
        {
            if (deathInfo.deathVariation != _deathVariation)
            {
                return false;
            }
        }

        return true;
    }
}
