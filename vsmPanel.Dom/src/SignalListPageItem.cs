/*
 * Holds the settings of a signal list page item as they are read from express nodes. Attribute
 * nodes fill view mode, view and filter identifiers, use mode and source column position;
 * container nodes build whole arrays of label and layer entries. Ids this class does not handle go
 * on to the PageItem reader, and the boolean result reports whether a node was taken. Each value
 * is stored through SetProperty under its property name, while the entry types are read-only
 * snapshots built once from one child node.
 */
using System;
using System.Linq;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
  public class SignalListPageItem : PageItem
  {
    private int _viewMode;
    private ulong _viewIdentifier;
    private ulong _filterRsn;
    private int _useMode;
    private int _sourceColumnPosition;
    private SignalListLabelEntry[] _labelEntries;
    private SignalListLayerEntry[] _layerEntries;


    /// <summary>
    /// Background and foreground start as white and black, so an item keeps these colours unless
    /// the base reader sets others.
    /// </summary>
    protected internal SignalListPageItem(DomObjectFactory factory, Panel panel)
      : base(factory, panel)
    {
      this.BackgroundColor = ColorArgb.White;
      this.ForegroundColor = ColorArgb.Black;
    }


    /// <summary>
    /// Z-order comes from the shared page item rule, not from a stored value.
    /// </summary>
    public override int ZIndex
    {
      get { return GetSmartPageItemZIndex(this); }
    }
    public int ViewMode
    {
      get { return _viewMode; }
      private set { SetProperty(ref _viewMode, value, "ViewMode"); }
    }
    public ulong ViewIdentifier
    {
      get { return _viewIdentifier; }
      private set { SetProperty(ref _viewIdentifier, value, "ViewIdentifier"); }
    }
    public ulong FilterRsn
    {
      get { return _filterRsn; }
      private set { SetProperty(ref _filterRsn, value, "FilterRsn"); }
    }
    public int UseMode
    {
      get { return _useMode; }
      private set { SetProperty(ref _useMode, value, "UseMode"); }
    }
    public int SourceColumnPosition
    {
      get { return _sourceColumnPosition; }
      private set { SetProperty(ref _sourceColumnPosition, value, "SourceColumnPosition"); }
    }
    /// <summary>
    /// Stays null until an Lbls container is read; an empty container gives an empty array instead.
    /// </summary>
    public SignalListLabelEntry[] LabelEntries
    {
      get { return _labelEntries; }
      private set { SetProperty(ref _labelEntries, value, "LabelEntries"); }
    }
    public SignalListLayerEntry[] LayerEntries
    {
      get { return _layerEntries; }
      private set { SetProperty(ref _layerEntries, value, "LayerEntries"); }
    }


    /// <summary>
    /// Returns true for the five ids handled here; any other id returns whatever the base reader
    /// returns.
    /// </summary>
    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        case EExpress.RsnList_ViewMode:
          this.ViewMode = node.GetValue<Int32>();
          break;

        case EExpress.RsnList_ViewRsn:
          this.ViewIdentifier = node.GetValue<UInt64>();
          break;

        case EExpress.RsnList_UseMode:
          this.UseMode = node.GetValue<Int32>();
          break;

        case EExpress.RsnList_SourceColumnPos:
          this.SourceColumnPosition = node.GetValue<Int32>();
          break;

        case EExpress.RsnList_FilterRsn:
          this.FilterRsn = node.GetValue<UInt64>();
          break;

        default:
          return base.ReadExpressAttribute(node, context);
      }
      return true;
    }
    protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        // Only children with id Lbl become entries and others are skipped; each read replaces the
        // whole array, so a second Lbls container discards the first one's entries.
        case EExpress.Lbls:
          this.LabelEntries = node
            .Where(childNode => childNode.Id == EExpress.Lbl)
            .Select(childNode => new SignalListLabelEntry(childNode)).ToArray();
          break;

        // Same rule as for labels: only Lay children count, and the array is replaced, not merged.
        case EExpress.Lays:
          this.LayerEntries = node
            .Where(childNode => childNode.Id == EExpress.Lay)
            .Select(childNode => new SignalListLayerEntry(childNode)).ToArray();
          break;

        default:
          return base.ReadExpressContainer(node, context);
      }
      return true;
    }
  }


  /// <summary>
  /// Read-only view of one label entry of the list, built from a single Lbl node.
  /// </summary>
  public sealed class SignalListLabelEntry
  {
    internal SignalListLabelEntry(ExpressNode node)
    {
      this.LabelIndex = node.Index;

      // Child ids other than ReadOnly and Fixed are ignored, so a flag whose node is absent stays
      // false.
      foreach (var childNode in node)
      {
        switch (childNode.Id)
        {
          case EExpress.RsnList_ReadOnly:
            this.IsReadOnly = childNode.GetValue<bool>();
            break;

          case EExpress.RsnList_Fixed:
            this.IsFixed = childNode.GetValue<bool>();
            break;
        }
      }
    }

    public int LabelIndex { get; }
    public bool IsFixed { get; }
    public bool IsReadOnly { get; }
  }

  public sealed class SignalListLayerEntry
  {
    internal SignalListLayerEntry(ExpressNode node)
    {
      this.LayerIndex = node.Index;
      // A missing LayerName child gives null through the null-conditional call, which ?? turns
      // into an empty string, so Name is never null.
      this.Name = node[EExpress.RsnList_LayerName]?.GetValue<string>() ?? "";
    }

    public int LayerIndex { get;}
    public string Name { get; }
  }
}
