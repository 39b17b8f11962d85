/*
 * Abstract pauseable-update base for death effects; subclasses implement starting with effect
 * parameters, shadow size and power, and stopping.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used outside the .NET Framework")]
public abstract class BaseDeathEffect : PauseableUpdateBehaviour
{
    public abstract void StartEffect(BaseEffectParams effectParams, float shadowSize, float power);
    public abstract void StopEffect();
}
