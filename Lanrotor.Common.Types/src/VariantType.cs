namespace Lanrotor.Common.Types
{
    /// <summary>
    /// The type of value a <see cref="Variant"/> holds. Values of different types sort in this
    /// order; the values equal the <see cref="VariantUnion.Tags"/>.
    /// </summary>
    public enum VariantType
    {
        Void,
        Bool,
        Int32,
        Int64,
        Single,
        Double,
        String,
        Octets
    }
}
