namespace Lanrotor.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when the string is not null and holds at least one character other than white
        /// space.
        /// </summary>
        public static bool IsVisible(this string value) => !string.IsNullOrWhiteSpace(value);

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
