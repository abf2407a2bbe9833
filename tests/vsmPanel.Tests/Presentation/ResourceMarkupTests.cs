using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace vsmPanel.Tests.Presentation;

/// <summary>
/// At load time WPF resolves each <c>{x:Static properties:Resources.…}</c> of the program's XAML by
/// reflection on public static members only; an internal one makes the view throw as it opens.
/// </summary>
public class ResourceMarkupTests
{
    [Fact]
    public void EveryResourceStringTheProgramsXamlReadsThroughXStatic_IsPublic()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "vsmPanel.sln")))
            root = root.Parent!;

        var names = Directory.EnumerateFiles(Path.Combine(root.FullName, "vsmPanel"), "*.xaml", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"\{x:Static properties:Resources\.(\w+)\}"))
            .Select(m => m.Groups[1].Value)
            .ToList();

        Assert.Contains("ActiveHostLabel", names);
        Assert.Contains("StorageObjectLabel", names);
        var resources = typeof(vsmPanel.Core.Kernel).Assembly.GetType("vsmPanel.Properties.Resources")!;
        Assert.All(names, n => Assert.NotNull(resources.GetProperty(n, BindingFlags.Public | BindingFlags.Static)));
    }
}
