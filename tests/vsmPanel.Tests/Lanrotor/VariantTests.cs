/*
 * Pins down the behavior of Lanrotor's Variant type. It covers equality under each comparison
 * type, the sort order VariantComparer gives, and which values VariantEqualityComparer treats as
 * duplicates. It also checks that a VariantContract restores every type and that
 * MetaDataDictionary looks names up without regard to case.
 */
using Lanrotor.Common.Types;
using Xunit;

namespace vsmPanel.Tests.Lanrotor;

public class VariantTests
{
    /// <summary>
    /// Exact and ExactWithIgnoreCase both require the same type, so int 1 differs from long 1 and 5
    /// differs from "5". Only the ConvertedToString kinds compare text. true matches "TRUE" only
    /// when case is ignored, Void converts to "", and byte arrays compare by content and length.
    /// </summary>
    public static TheoryData<Variant, Variant, VariantComparisonType, bool> EqualityCases => new()
    {
        { new Variant(1), new Variant(1L), VariantComparisonType.Exact, false },
        { new Variant(1), new Variant(1), VariantComparisonType.Exact, true },
        { new Variant("abc"), new Variant("ABC"), VariantComparisonType.Exact, false },
        { new Variant("abc"), new Variant("ABC"), VariantComparisonType.ExactWithIgnoreCase, true },
        { new Variant(5), new Variant("5"), VariantComparisonType.ExactWithIgnoreCase, false },
        { new Variant(5), new Variant("5"), VariantComparisonType.ConvertedToString, true },
        { new Variant(true), new Variant("TRUE"), VariantComparisonType.ConvertedToString, false },
        { new Variant(true), new Variant("TRUE"), VariantComparisonType.ConvertedToStringWithIgnoreCase, true },
        { Variant.Void, new Variant(""), VariantComparisonType.ConvertedToString, true },
        { Variant.Void, Variant.Void, VariantComparisonType.Exact, true },
        { new Variant(new byte[] { 1, 2 }), new Variant(new byte[] { 1, 2 }), VariantComparisonType.Exact, true },
        { new Variant(new byte[] { 1, 2 }), new Variant(new byte[] { 1, 2, 0 }), VariantComparisonType.Exact, false },
    };

    [Theory]
    [MemberData(nameof(EqualityCases))]
    public void Equality_depends_on_type_and_comparison(Variant x, Variant y, VariantComparisonType comparison, bool expected)
    {
        Assert.Equal(expected, x.Equals(y, comparison));
    }

    [Fact]
    public void Comparer_orders_by_type_then_by_value()
    {
        var values = new List<Variant>
        {
            new Variant("b"), new Variant(2.5), new Variant(10), new Variant(new byte[] { 1, 2 }),
            new Variant(-3), new Variant(true), Variant.Void, new Variant("a"), new Variant(new byte[] { 1 }),
        };

        values.Sort(new VariantComparer());

        // Values sort by type before value, so the ints -3 and 10 come before the double 2.5. Byte
        // arrays print as hex, and { 1 } sorts before { 1, 2 }.
        Assert.Equal(
            new[] { "Void", "True", "-3", "10", "2.5", "a", "b", "01", "0102" },
            values.Select(v => v.ToString()));
    }

    [Fact]
    public void Comparer_orders_far_apart_numbers_and_nan_without_overflow()
    {
        // Subtracting int.MinValue from int.MaxValue would overflow an int, yet the order must
        // still be correct.
        Assert.True(VariantComparer.Compare(new Variant(int.MinValue), new Variant(int.MaxValue)) < 0);
        Assert.True(VariantComparer.Compare(new Variant(long.MaxValue), new Variant(long.MinValue)) > 0);
        // NaN sorts below 1, and an infinity compares equal to itself.
        Assert.True(VariantComparer.Compare(new Variant(float.NaN), new Variant(1f)) < 0);
        Assert.Equal(0, VariantComparer.Compare(new Variant(double.PositiveInfinity), new Variant(double.PositiveInfinity)));
    }

    [Fact]
    public void Equality_comparer_keeps_equal_values_of_one_type_only_once()
    {
        var set = new HashSet<Variant>(new VariantEqualityComparer())
        {
            new Variant(1), new Variant(1), new Variant(1L), new Variant("1"), new Variant(new byte[] { 9 }), new Variant(new byte[] { 9 }),
        };

        // Four values remain: int 1, long 1, "1" and the one { 9 } array.
        Assert.Equal(4, set.Count);
    }

    /// <summary>
    /// One value of each type, including a long beyond 32 bits and Void.
    /// </summary>
    public static TheoryData<Variant> ContractCases => new()
    {
        new Variant(true), new Variant(-7), new Variant(1L << 40), new Variant(1.5f), new Variant(-2.25),
        new Variant("text"), new Variant(new byte[] { 0x0A, 0xFF }), Variant.Void,
    };

    [Theory]
    [MemberData(nameof(ContractCases))]
    public void Contract_restores_type_and_value(Variant value)
    {
        var restored = VariantContract.Create(value).ToVariant();

        Assert.Equal(value.Type, restored.Type);
        Assert.Equal(value, restored);
    }

    [Fact]
    public void Metadata_names_ignore_case_and_missing_names_give_void()
    {
        var metaData = new MetaDataDictionary();
        metaData.SetInt32("Gain", 3);
        metaData.SetString("GAIN", "high");

        // "GAIN" replaces "Gain", so there is one entry and it holds the string.
        Assert.Equal(1, metaData.Count);
        Assert.Equal(new Variant("high"), metaData["gain"]);
        // A missing name gives a Void value rather than throwing.
        Assert.Equal(VariantType.Void, metaData["other"].Type);
        // The entry keeps the spelling of the most recent write.
        Assert.Equal("GAIN", metaData.Single().name);
    }
}
