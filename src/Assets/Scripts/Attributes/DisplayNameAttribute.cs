using System;

/// <summary>
/// The DisplayNameAttribute allows you to rename a type or field in the inspector
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public sealed class DisplayNameAttribute : Attribute
{
    public DisplayNameAttribute(string fieldName)
    {
        FieldName = fieldName;
    }

    public string FieldName { get; private set; }
}
