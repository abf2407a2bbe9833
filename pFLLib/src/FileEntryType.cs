namespace pFLLib
{
  public enum FileEntryType
  {
    Installer = 1,
    Executable = 2,
    Content = 3,
    /// <summary>
    /// The updater of a product update package; it stands first in the package.
    /// </summary>
    Framework = 4,
  }
}
