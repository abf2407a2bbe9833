/*
 * Names the two kinds of value a generic list column holds, coded 0 and 1.
 */
namespace vsmPanel.Dom
{
  public enum GenericListColumnValueType
  {
    ImageId = 0,
    String = 1,
  }
}
