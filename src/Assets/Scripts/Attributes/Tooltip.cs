using System;

/// <summary>
/// The TooltipAttribute allows you to add tooltips to fields in the inspector
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public sealed class TooltipAttribute : Attribute
{
    public TooltipAttribute(string tooltipText)
    {
        Text = tooltipText;
    }

    public string Text { get; private set; }
}
