using System;
using System.Reflection;

namespace Lanrotor.Common.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's <see cref="DescriptionAttribute"/>, or the member name when it
        /// has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            var attribute = value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>();

            return attribute?.Description ?? name;
        }
    }
}
