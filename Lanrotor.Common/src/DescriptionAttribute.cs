using System;

namespace Lanrotor.Common
{
    /// <summary>
    /// A text for an enum member, read by <see cref="Extensions.EnumExtensions.GetDescription"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
