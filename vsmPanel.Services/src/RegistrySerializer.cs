namespace vsmPanel.Services;

using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;

/// <summary>
/// Provides a generalized registry serialization utility. Uses XML serialization infrastructure for conversion.
/// </summary>
public static class RegistrySerializer
{
    /// <summary>
    /// Attempts to load settings from a registry key name and value name.
    /// </summary>
    /// <typeparam name="T">Must support the generic class parameters and XMLSerializable.</typeparam>
    /// <param name="registryKeyName">Registry key path (including hive)</param>
    /// <param name="registryValueName">Registry value name.</param>
    /// <param name="settings">(OUT) Object Settings.</param>
    /// <returns>true if settings were loaded.</returns>
    public static bool TryLoad<T>(string registryKeyName, string registryValueName, out T settings)
        where T : class
    {
        // Reads only REG_MULTI_SZ values, which come back as string arrays. A value of any other
        // kind, or a missing value, yields false, as does XML that cannot be parsed.
        settings = default(T);
        try
        {
            string[] data = Registry.GetValue(registryKeyName, registryValueName, null) as string[];
            if (data != null)
            {
                if (data.Length > 0)
                {
                    // Lines are rejoined with newlines. Write removed blank lines, but whitespace
                    // between XML elements does not change the result.
                    string joined = string.Join(Environment.NewLine, data);
                    settings = XmlSerializer.FromXml<T>(joined);
                }
            }
            return (settings != null);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes the current object state to the appropriate registry keys.
    /// </summary>
    /// <param name="registryKeyName">Registry key path (including hive)</param>
    /// <param name="registryValueName">Registry value name.</param>
    public static bool TryWrite<T>(T settings, string registryKeyName, string registryValueName) where T : class
    {
        try
        {
            Write<T>(settings, registryKeyName, registryValueName);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Writes the current object state to the appropriate registry keys.
    /// </summary>
    /// <param name="registryKeyName">Registry key path (including hive)</param>
    /// <param name="registryValueName">Registry value name.</param>
    public static void Write<T>(T settings, string registryKeyName, string registryValueName) where T : class
    {
        string xml = XmlSerializer.ToXml(settings);
        // Stored one line per string, because a multi-string value cannot hold empty strings.
        string[] data = xml.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        Registry.SetValue(
            registryKeyName,
            registryValueName,
            data,
            RegistryValueKind.MultiString);
    }
}
