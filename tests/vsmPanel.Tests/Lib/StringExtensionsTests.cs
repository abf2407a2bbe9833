/*
 * Pins the string extension helpers on valid, invalid and null input.
 */
using vsmPanel.Lib.Extensions;
using Xunit;

namespace vsmPanel.Tests.Lib;

public class StringExtensionsTests
{
    [Theory]
    [InlineData("1", true)]
    [InlineData("0", false)]
    [InlineData("True", true)]
    [InlineData("false", false)]
    [InlineData("x", false)]
    [InlineData(null, false)]
    public void ToBooleanReadsWordsAndNumbers(string text, bool expected)
    {
        // Null or unrecognised text reads as false, and words match regardless of case.
        Assert.Equal(expected, text.ToBoolean());
    }

    [Theory]
    [InlineData("42", 42)]
    [InlineData("-7", -7)]
    [InlineData("4x", 100)]
    [InlineData(null, 100)]
    public void ToIntegerFallsBackToDefault(string text, int expected)
    {
        // Text that is not a whole integer, such as 4x, and null both give the fallback 100.
        Assert.Equal(expected, text.ToInteger(100));
    }

    [Theory]
    [InlineData("line1\r\nline2\tend", "line1\\ line2\\ end")]
    [InlineData("\r\nin\r\n", "in")]
    public void ControlCharacterRunsAreReplacedOnceAndTrimmed(string text, string expected)
    {
        // Each run of control characters, such as \r\n, becomes one marker. With both flags set,
        // runs at either end are dropped instead.
        Assert.Equal(expected, text.ReplaceeControlCharacters("\\ ", true, true));
    }

    [Fact]
    public void CuttingHelpersMarkWhatTheyDrop()
    {
        Assert.Equal("abc...", "abcdef".Truncate(3));
        Assert.Equal("abc", "abc".Truncate(3));
        Assert.Equal("first...", "first\r\nsecond".ReplaceMultiline("..."));
        Assert.Equal("ab", "a\r\nb".RemoveControlCharacters());
    }
}
