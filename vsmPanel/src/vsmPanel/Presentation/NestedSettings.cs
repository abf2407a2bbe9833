using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using vsmPanel.Lib.Collections.Extensions;

namespace vsmPanel.Presentation;

/// <summary>
/// Keeps UI/UX choices save in the registry for a panel.
/// </summary>
internal class NestedSettings
{
    #region Fields

    /// <summary>
    /// Created lazily on first access to Instance, without locking.
    /// </summary>
    private static NestedSettings s_instance;

    #endregion // Fields

    #region Constructors

    private NestedSettings()
    {
    }

    #endregion // Constructors

    #region Properties

    public static NestedSettings Instance => s_instance ??= new NestedSettings();

   public const string RegKeyName = @"HKEY_CURRENT_USER\Software\VirtualStudioManager\vsmPanel";
   public const string RegValueBaseName = "Nested";

   #endregion // Properties

   #region Methods

   public static void Save()
   {
      try
      {
         // Each panel is written as a separate value, named "Nested-<panel number>".
         foreach (var kvp in Instance._mainWindowLocationById)
         {
            // Every registry failure is swallowed, so saving never throws.
            Registry.SetValue(RegKeyName, $"{RegValueBaseName}-{kvp.Key}", Utility.ConvertToString(kvp.Value));
         }
      }
      catch {}
   }

    public static void Load()
    {
      try
      {
         // This must be the same key as RegKeyName, which is given in its HKEY_CURRENT_USER form
         // for Registry.SetValue.
         RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\VirtualStudioManager\vsmPanel");
         if (regKey != null)
         {
            // Existing entries are cleared only when the key exists, so a missing key keeps the
            // in-memory locations.
            Instance._mainWindowLocationById.Clear();

            Func<string, int?> convertToInteger = (str) =>
            {
               if (Int32.TryParse(str, out int result))
               {
                  return result;
               }
               else
               {
                  return null;
               }
            };

            // For example, "Nested-3" maps to panel 3; names without a dash, or with a part after
            // the dash that is not a number, and values that are not strings are skipped.
            regKey.GetValueNames()
                // Filter names that start with [RegValueBaseName]
                .Where((valueName) => valueName.StartsWith(RegValueBaseName))
                // Split value name into two parts by [-]
                .Select(valueName => new { valueName = valueName, nameTokens = valueName.Split('-') })
                // Check if value name has at least two parts
                .Where(a => a.nameTokens.Length > 1)
                // Append panel number given the second part of the value name
                .Select(a => new { a.valueName, panelNumber = convertToInteger(a.nameTokens[1]) })
                // Filter those item that could not be converted;
                .Where(a => a.panelNumber.HasValue)
                // Obtain values as strings
                .Select(a => new { a.valueName, a.panelNumber, value = regKey.GetValue(a.valueName, null) as string })
                // Require value not to be null
                .Where(a => a.value != null)
                // Convert strings to appropriate objects
                .Select(a => new { panelNumber = a.panelNumber.Value, location = Utility.ConvertFromString<System.Windows.Point>(a.value) })
                // Add to collection
                .ForEach((item) =>
                {
                   // Add throws on a duplicate number, and the outer catch then stops the load,
                   // leaving the entries added so far.
                   Instance._mainWindowLocationById.Add(item.panelNumber, item.location);
                });
         }
      }
      catch {}
   }

    public void SetMainWindowLocation(int panelNumber, System.Windows.Point location)
    {
      // Setting an existing panel number overwrites its location.
      _mainWindowLocationById[panelNumber] = location;
   }

    public System.Windows.Point GetMainWindowLocation(int panelNumber)
    {
      if (_mainWindowLocationById.ContainsKey(panelNumber))
      {
         return _mainWindowLocationById[panelNumber];
      }

      // Unknown panels default to (100, 100).
      return new System.Windows.Point(100, 100);
   }

   #endregion // Methods
   
   #region Fields

   private Dictionary<int, System.Windows.Point> _mainWindowLocationById = new Dictionary<int, System.Windows.Point>();

    #endregion // Fields
}
