/*
 * Holds the settings of a view page item read from express attributes: a view identifier, a
 * read-only flag and three modes kept as raw integers. Reading the view identifier also sets the
 * item's own Rsn from the enclosing node. Ids not handled here go to the PageItem reader, and the
 * boolean result reports whether a node was taken.
 */
using System;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
  public class ViewPageItem : PageItem
  {
    private ulong _viewRsn;
    private bool _isReadOnly;
    /// <summary>
    /// Confirmation, view and target lock modes are stored as the ints given, with no range check.
    /// </summary>
    private int _confirmationMode;
    private int _viewMode;
    private int _targetLockMode;


    protected internal ViewPageItem(DomObjectFactory factory, Panel panel)
      : base(factory, panel)
    {
    }


    public override int ZIndex
    {
      get { return GetSmartPageItemZIndex(this); }
    }
    public ulong ViewRsn
    {
      get { return _viewRsn; }
      private set { SetProperty(ref _viewRsn, value, "ViewRsn"); }
    }
    public bool IsReadOnly
    {
      get { return _isReadOnly; }
      private set { SetProperty(ref _isReadOnly, value, "IsReadOnly"); }
    }
    public int ConfirmationMode
    {
      get { return _confirmationMode; }
      private set { SetProperty(ref _confirmationMode, value, "ConfirmationMode"); }
    }
    public int ViewMode
    {
      get { return _viewMode; }
      private set { SetProperty(ref _viewMode, value, "ViewMode"); }
    }
    public int TargetLockMode
    {
      get { return _targetLockMode; }
      private set { SetProperty(ref _targetLockMode, value, "TargetLockMode"); }
    }


    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        // Besides storing the value, this case copies the Rsn of the attribute's parent node onto
        // the item; an item whose nodes lack this attribute keeps whatever Rsn it had.
        case EExpress.RsnList_ViewRsn:
          this.ViewRsn = node.GetValue<UInt64>();
          this.Rsn = node.Parent.Rsn;
          break;

        case EExpress.RsnList_ReadOnly:
          this.IsReadOnly = node.GetValue<Boolean>();
          break;

        case EExpress.RsnList_ConfirmationMode:
          this.ConfirmationMode = node.GetValue<Int32>();
          break;

        case EExpress.RsnList_ViewMode:
          this.ViewMode = node.GetValue<Int32>();
          break;

        case EExpress.RsnList_TargetLockMode:
          this.TargetLockMode = node.GetValue<Int32>();
          break;

        default:
          return base.ReadExpressAttribute(node, context);
      }
      return true;
    }
  }
}
