using System;

namespace vsmPanel.Lib.Annotations;

/// <summary>
/// Documents that the marked parameter, field, property or return value is never null.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
public sealed class NotNullAttribute : Attribute
{
}
