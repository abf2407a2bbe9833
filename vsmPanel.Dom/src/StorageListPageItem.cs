/*
 * Holds the settings of a storage list page item as they are read from express nodes. An SCat
 * container becomes a new root StorageFolder, and nine boolean attributes say whether discs and
 * folders may be created, removed or renamed, whether load and store are allowed and whether the
 * user must confirm. Every flag is false until its node is read. Ids not handled here go to the
 * PageItem reader, and the boolean result reports whether a node was taken.
 */
using System;
using vsmPanel.Data;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
  public class StorageListPageItem : PageItem
  {
    /// <summary>
    /// Null until an SCat container is read; each later SCat replaces it with a new folder.
    /// </summary>
    private StorageFolder _rootFolder;
    private bool _isDiscCreationAllowed;
    private bool _isDiscRemovalAllowed;
    private bool _isDiscRenamingAllowed;
    private bool _isFolderCreationAllowed;
    private bool _isFolderRemovalAllowed;
    private bool _isFolderRenamingAllowed;
    private bool _isLoadAllowed;
    private bool _isStoreAllowed;
    private bool _isConfirmationRequired;


    public StorageListPageItem(DomObjectFactory factory, Panel panel)
      : base(factory, panel)
    {
    }

    /// <summary>
    /// Z-order comes from the shared page item rule, not from a stored value.
    /// </summary>
    public override int ZIndex
    {
      get
      { return PageItem.GetSmartPageItemZIndex(this); }
    }
    public StorageFolder RootFolder
    {
      get { return _rootFolder; }
      private set { SetProperty(ref _rootFolder, value, "RootFolder"); }
    }
    public bool IsDiscCreationAllowed
    {
      get { return _isDiscCreationAllowed; }
      private set { SetProperty(ref _isDiscCreationAllowed, value, "IsDiscCreationAllowed"); }
    }
    public bool IsDiscRemovalAllowed
    {
      get { return _isDiscRemovalAllowed; }
      private set { SetProperty(ref _isDiscRemovalAllowed, value, "IsDiscRemovalAllowed"); }
    }
    public bool IsDiscRenamingAllowed
    {
      get { return _isDiscRenamingAllowed; }
      private set { SetProperty(ref _isDiscRenamingAllowed, value, "IsDiscRenamingAllowed"); }
    }
    public bool IsFolderCreationAllowed
    {
      get { return _isFolderCreationAllowed; }
      private set { SetProperty(ref _isFolderCreationAllowed, value, "IsFolderCreationAllowed"); }
    }
    public bool IsFolderRemovalAllowed
    {
      get { return _isFolderRemovalAllowed; }
      private set { SetProperty(ref _isFolderRemovalAllowed, value, "IsFolderRemovalAllowed"); }
    }
    public bool IsFolderRenamingAllowed
    {
      get { return _isFolderRenamingAllowed; }
      private set { SetProperty(ref _isFolderRenamingAllowed, value, "IsFolderRenamingAllowed"); }
    }
    public bool IsLoadAllowed
    {
      get { return _isLoadAllowed; }
      private set { SetProperty(ref _isLoadAllowed, value, "IsLoadAllowed"); }
    }
    public bool IsStoreAllowed
    {
      get { return _isStoreAllowed; }
      private set { SetProperty(ref _isStoreAllowed, value, "IsStoreAllowed"); }
    }
    public bool IsConfirmationRequired
    {
      get { return _isConfirmationRequired; }
      private set { SetProperty(ref _isConfirmationRequired, value, "IsConfirmationRequired"); }
    }


    /// <summary>
    /// Returns true only for SCat; other containers return whatever the base reader returns.
    /// </summary>
    protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        case EExpress.SCat:
          // The folder gets a null first argument, the context's storage and false before being
          // filled from the node.
          var storageFolder = new StorageFolder(null, context.Storage, false);
          // The folder reads the node and gets the context's refreshable collector before it is
          // assigned; if reading throws, RootFolder keeps its earlier value.
          storageFolder.ReadExpress(node, context.RefreshableCollector);
          this.RootFolder = storageFolder;
          break;

        default:
          return base.ReadExpressContainer(node, context);
      }
      return true;
    }
    /// <summary>
    /// Returns true for the nine flag ids; any other id returns whatever the base reader returns.
    /// </summary>
    protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
    {
      switch (node.Id)
      {
        case EExpress.CfgMMD_DiscCreation:
          this.IsDiscCreationAllowed = node.GetValue<Boolean>();
          break;

        case EExpress.CfgMMD_DiscRemoval:
          this.IsDiscRemovalAllowed = node.GetValue<Boolean>();
          break;

        case EExpress.CfgMMD_DiscRenaming:
          this.IsDiscRenamingAllowed = node.GetValue<Boolean>();
          break;

        case EExpress.CfgMMD_FolderCreation:
          this.IsFolderCreationAllowed = node.GetValue<bool>();
          break;

        case EExpress.CfgMMD_FolderRemoval:
          this.IsFolderRemovalAllowed = node.GetValue<bool>();
          break;

        case EExpress.CfgMMD_FolderRenaming:
          this.IsFolderRenamingAllowed = node.GetValue<bool>();
          break;

        case EExpress.CfgMMD_LoadAllowed:
          this.IsLoadAllowed = node.GetValue<Boolean>();
          break;

        case EExpress.CfgMMD_StoreAllowed:
          this.IsStoreAllowed = node.GetValue<Boolean>();
          break;

        // The UserConfirm node sets IsConfirmationRequired.
        case EExpress.CfgMMD_UserConfirm:
          this.IsConfirmationRequired = node.GetValue<bool>();
          break;

        default:
          return base.ReadExpressAttribute(node, context);
      }
      return true;
    }
  }
}
