/*
 * Pairs a theme's display name with the path of its resource dictionary.
 */
namespace vsmPanel.Lib.Controls.Wpf;

public struct ThemePath
{
    public string Name;

    public string DictionaryPath;

    public ThemePath(string name, string dictionaryPath)
    {
        Name = name;
        DictionaryPath = dictionaryPath;
    }
}
