namespace Lanrotor.Common.Types
{
    /// <summary>
    /// How <see cref="Variant.Equals(Variant, VariantComparisonType)"/> compares two values.
    /// </summary>
    public enum VariantComparisonType
    {
        /// <summary>
        /// Same type and same value.
        /// </summary>
        Exact,

        /// <summary>
        /// As Exact, but strings ignore case.
        /// </summary>
        ExactWithIgnoreCase,

        /// <summary>
        /// The string forms are equal, whatever the types.
        /// </summary>
        ConvertedToString,

        /// <summary>
        /// The string forms are equal ignoring case, whatever the types.
        /// </summary>
        ConvertedToStringWithIgnoreCase
    }
}
