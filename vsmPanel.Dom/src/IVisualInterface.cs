/*
 * Exposes the margin and offset of panel elements as integer points.
 */
using vsmPanel.Lib.Base;

namespace vsmPanel.Dom
{
  public interface IVisualInterface
  {
    IntegerPoint PanelElementMargin { get; }
    IntegerPoint PanelElementOffset { get; }
  }
}
