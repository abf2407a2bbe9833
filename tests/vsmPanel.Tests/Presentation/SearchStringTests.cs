/*
 * Finds SearchString by name through reflection, builds it from the query and calls FindIn. A
 * query ending in an open parenthesis still matches, ignoring case, on the words before it.
 */
using System.Reflection;
using Xunit;

namespace vsmPanel.Tests.Presentation;

public class SearchStringTests
{
    static bool FindIn(string query, string text)
    {
        var type = typeof(vsmPanel.Core.Kernel).Assembly.GetType("vsmPanel.Presentation.SearchString")!;
        var search = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public, null, new object[] { query }, null);
        return (bool)type.GetMethod("FindIn")!.Invoke(search, new object[] { text })!;
    }

    [Fact]
    public void QueryEndingWithOpenParenthesis_MatchesOnTheWordsTypedSoFar()
    {
        Assert.True(FindIn("studio (", "Studio A ready"));
        Assert.False(FindIn("studio (", "Gallery ready"));
    }
}
