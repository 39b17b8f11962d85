/*
 * Swaps the strength, weakness, immunity and status-immunity settings of the StatusableBase on the
 * same object for the serialized ones while the event is enabled, and restores the saved settings
 * on Disable. Enable must run before Disable, since Disable writes back whatever Enable last
 * saved.
 */
using UnityEngine;

/// <summary>
/// Changes weaknesses on an enemy.
/// </summary>
[AddComponentMenu("iMagicka/Enemy Behaviors/Events/Set Weaknesses")]
public class SetWeaknessEvent : EnemyEventBase
{
    #region Private
    [SerializeField]
    private StatusableBase.StatusableInfo info;

    private StatusableBase statusable;
    private Elements totalWeak;
    private Elements totalStrong;
    private Elements totalImmune;
    private StatusConditions totalStatus;
    private Elements oldWeak;
    private Elements oldStrong;
    private Elements oldImmune;
    private StatusConditions oldStatus;
    #endregion

    #region MonoBehaviour methods
    void Awake()
    {
        statusable = GetComponent<StatusableBase>();
        // The values Enable applies are read from info only here, in Awake.
        totalWeak = info.Weak;
        totalStrong = info.Strong;
        totalImmune = info.Immune;
        totalStatus = info.ImmuneStatuses;
    }
    #endregion

    #region EnemyEventBase methods
    public override bool CanUse { get { return true; } }
    public override void Enable()
    {
        // Saves the current settings before they are overwritten. Both the getter and the setter
        // take strong before weak.
        statusable.GetWeaknessInfo(ref oldStrong, ref oldWeak, ref oldImmune, ref oldStatus);
        statusable.SetWeaknessInfo(totalStrong, totalWeak, totalImmune, totalStatus);
    }

    public override void Disable()
    {
        statusable.SetWeaknessInfo(oldStrong, oldWeak, oldImmune, oldStatus);
    }
    #endregion
}
