using System;

/// <summary>
/// The PersistentScriptableObject attribute ensures that assets that are automatically persisted, so that they won't be unloaded when switching scenes. Only one instance of a type with the PersistentScriptableObject attribute will be persisted.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PersistentScriptableObjectAttribute : Attribute
{
    public PersistentScriptableObjectAttribute()
    {
    }
}
