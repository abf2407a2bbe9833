namespace pFLLib
{
  public enum FileEntryType
  {
    Installer = 1,
    Executable = 2,
    Content = 3,
  }
}
