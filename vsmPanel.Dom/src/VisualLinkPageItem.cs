/*
 * Holds the settings of a visual link page item read from express attributes: a reference target
 * identifier, a label index, read-only and family colour flags, and three pooling flags. Family
 * colours start enabled and all other flags start false, so a missing attribute leaves these
 * defaults. Ids not handled here go to the PageItem reader, and the boolean result reports whether
 * a node was taken.
 */
using System;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
  public class VisualLinkPageItem : PageItem
  {
    private bool _isFamilyColorsEnabled;
    private ulong _referenceTargetRsn;
    private bool _isReadOnly;
    private int _labelIndex;
    private bool _isPoolingVisible;
    private bool _isPoolingExpanded;
    private bool _isPoolingEditable;


    protected internal VisualLinkPageItem(DomObjectFactory factory, Panel panel)
      : base(factory, panel)
    {
      // The field is set directly, not through the property, so no change is raised for this
      // default.
      _isFamilyColorsEnabled = true;
    }

    public override int ZIndex
    {
      get
      { return PageItem.GetSmartPageItemZIndex(this); }
    }
    public ulong ReferenceTargetRsn
    {
      get { return _referenceTargetRsn; }
      private set { SetProperty(ref _referenceTargetRsn, value, "ReferenceTargetRsn"); }
    }
    public bool IsReadOnly
    {
      get { return _isReadOnly; }
      private set { SetProperty(ref _isReadOnly, value, "IsReadOnly"); }
    }
    public bool IsFamilyColorsEnabled
    {
      get { return _isFamilyColorsEnabled; }
      private set { SetProperty(ref _isFamilyColorsEnabled, value, "IsFamilyColorsEnabled"); }
    }
    public int LabelIndex
    {
      get { return _labelIndex; }
      private set { SetProperty(ref _labelIndex, value, "LabelIndex"); }
    }
    public bool IsPoolingVisible
    {
      get { return _isPoolingVisible; }
      private set { SetProperty(ref _isPoolingVisible, value, "IsPoolingVisible"); }
    }
    public bool IsPoolingExpanded
    {
      get { return _isPoolingExpanded; }
      private set { SetProperty(ref _isPoolingExpanded, value, "IsPoolingExpanded"); }
    }
    public bool IsPoolingEditable
    {
      get { return _isPoolingEditable; }
      private set { SetProperty(ref _isPoolingEditable, value, "IsPoolingEditable"); }
    }


    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        case EExpress.RefTargetRsn:
          this.ReferenceTargetRsn = node.GetValue<UInt64>();
          break;

        case EExpress.RsnList_ReadOnly:
          this.IsReadOnly = node.GetValue<Boolean>();
          break;

        case EExpress.Tabl_EnableFamilyColors:
          this.IsFamilyColorsEnabled = node.GetValue<Boolean>();
          break;

        case EExpress.RsnList_LabelIndex:
          this.LabelIndex = node.GetValue<Int32>();
          break;

        // The property names differ from the node ids: ShowPoolVertically sets IsPoolingVisible,
        // ShowPoolNested sets IsPoolingExpanded and PoolEditable sets IsPoolingEditable.
        case EExpress.Pool_ShowPoolVertically:
          this.IsPoolingVisible = node.GetValue<Boolean>();
          break;

        case EExpress.Pool_ShowPoolNested:
          this.IsPoolingExpanded = node.GetValue<Boolean>();
          break;

        case EExpress.Pool_PoolEditable:
          this.IsPoolingEditable = node.GetValue<Boolean>();
          break;

        default:
          return base.ReadExpressAttribute(node, context);
      }
      return true;
    }
  }
}
