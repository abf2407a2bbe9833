/*
 * Assembly-level attribute that carries a package moniker, a version number and one class id for
 * each processor architecture, x86 and x64. All values are set once through its constructor.
 */
using System;

namespace pFLLib
{
  [AttributeUsage(AttributeTargets.Assembly)]
  public class PflAttribute : Attribute
  {
    #region Properties

    public string Moniker { get; private set; }
    public ushort Version { get; private set; }
    public ushort ClassId_x86 { get; private set; }
    public ushort ClassId_x64 { get; private set; }

    #endregion Properties

    #region Constructors

    public PflAttribute(string moniker, ushort version, ushort classId_x86, ushort classId_x64)
    {
      Moniker = moniker;
      Version = version;
      ClassId_x86 = classId_x86;
      ClassId_x64 = classId_x64;
    }

    #endregion Constructors
  }
}
