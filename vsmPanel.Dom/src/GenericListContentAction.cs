/*
 * Names four actions on generic list content, coded 0 to 3.
 */
namespace vsmPanel.Dom
{
  public enum GenericListContentAction
  {
    Absolute = 0,
    Update = 1,
    Insert = 2,
    Remove = 3,
  }
}
