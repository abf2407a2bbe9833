using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Base;
using vsmPanel.Data;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Transport;

namespace vsmPanel.Dom
{
    /// <summary>
    /// Represents a Cortex panel
    /// </summary>
    public class Panel : DomObject
    {
        #region fields
        private readonly Lazy<VisualLinkHolder> _visualLinks;
        private readonly Lazy<RecordingHolder> _recordingState;
        private readonly Lazy<ScheduledActionHolder> _recordedActions;
        private readonly Lazy<CommandHolder> _commands;
        private readonly Lazy<TimerHolder> _timers;
        private readonly IDictionary<int, string> _buttonLayoutStrings = new ReferenceHash<int, string>();

        private int _number;
        private IntegerSize _size;
        private Guid _configurationGuid;
        private bool _isRecording;
        private int _selectionStyle;
        private EntryMode _entryMode;
        private readonly List<PanelButton> _layoutButtons = new List<PanelButton>(256);
        private IntegerRect[] _layoutButtonPositions = new IntegerRect[256];
        #endregion

        #region constructors
        protected internal Panel(DomObjectFactory factory, byte s101Identifier, int panelNumber) : base(factory)
        {
            S101Identifier = s101Identifier;
            _number = panelNumber;

            _visualLinks = Lazy.Let(() => new VisualLinkHolder());
            _recordingState = Lazy.Let(() => new RecordingHolder());
            _recordedActions = Lazy.Let(() => new ScheduledActionHolder(RecordingState));
            _commands = Lazy.Let(() => new CommandHolder());
            _timers = Lazy.Let(() => new TimerHolder());

            _layoutButtons.AddRange(Enumerable.Range(0, _layoutButtons.Capacity).Select(i => default(PanelButton)));
        }
        #endregion

        #region properties

        #region public properties
        /// <summary>
        /// Gets the S101 message identifier for messages concerning this DOM object.
        /// </summary>
        public byte S101Identifier { get; }

        /// <summary>
        /// Gets the panel's number.
        /// </summary>
        public int Number
        {
            get { return _number; }
            private set { SetProperty(ref _number, value); }
        }

        public IntegerRect[] LayoutButtonPositions
        {
            get { return _layoutButtonPositions; }
            private set { SetProperty(ref _layoutButtonPositions, value); }
        }

        /// <summary>
        /// Gets the panel's size in pixel [800 x 600].
        /// </summary>
        public IntegerSize Size
        {
            get { return _size; }
            private set { SetProperty(ref _size, value); }
        }

        /// <summary>
        /// Gets the panel's configuration GUID, a unique identifier which defines the panel's layout.
        /// </summary>
        public Guid ConfigurationGuid
        {
            get { return _configurationGuid; }
            private set { SetProperty(ref _configurationGuid, value); }
        }

        /// <summary>
        /// Gets if the panel is currently in recording state.
        /// </summary>
        public bool IsRecording
        {
            get { return _isRecording; }
            private set { SetProperty(ref _isRecording, value); }
        }

        /// <summary>
        /// Gets the default button selection style [0 = Toggle, else = Push].
        /// </summary>
        public int SelectionStyle
        {
            get { return _selectionStyle; }
            private set { SetProperty(ref _selectionStyle, value); }
        }

        /// <summary>
        /// Gets the current entry mode of the panel.
        /// </summary>
        public EntryMode EntryMode
        {
            get { return _entryMode; }
            private set { SetProperty(ref _entryMode, value); }
        }

        /// <summary>
        /// Gets the list of buttons that are part of the panel layout.
        /// </summary>
        public IList<PanelButton> LayoutButtons
        {
            get { return _layoutButtons; }
        }

        /// <summary>
        /// Gets a collection that holds the pictures used by the panel.
        /// </summary>
        public IDictionary<int, PanelPicture> Pictures { get; } = new ReferenceHash<int, PanelPicture>();

        /// <summary>
        /// Gets a collection that holds the scopes available on this panel.
        /// </summary>
        public IDictionary<int, PanelScope> Scopes { get; } = new ReferenceHash<int, PanelScope>();

        /// <summary>
        /// Gets a collection that holds the buttons available on this panel.
        /// </summary>
        public IDictionary<ulong, PanelButton> Buttons { get; } = new ReferenceHash<ulong, PanelButton>();

        /// <summary>
        /// Gets a collection that holds the page items available on this panel.
        /// </summary>
        public IDictionary<ulong, PageItem> PageItems { get; } = new ReferenceHash<ulong, PageItem>();

        /// <summary>
        /// Gets a data holder for the visual links.
        /// </summary>
        public VisualLinkHolder VisualLinks
        {
            get { return _visualLinks.Value; }
        }

        /// <summary>
        /// Gets a data holder for the recording state.
        /// </summary>
        public RecordingHolder RecordingState
        {
            get { return _recordingState.Value; }
        }

        /// <summary>
        /// Gets a data holder for recorded actions.
        /// </summary>
        public ScheduledActionHolder RecordedActions
        {
            get { return _recordedActions.Value; }
        }

        /// <summary>
        /// Gets a data holder for the commands.
        /// </summary>
        public CommandHolder Commands
        {
            get { return _commands.Value; }
        }

        /// <summary>
        /// Gets a data holder for the timers.
        /// </summary>
        public TimerHolder Timers
        {
            get { return _timers.Value; }
        }
        #endregion

        #region protected internal properties

        protected internal string GetButtonLayoutString(int id)
        {
            return _buttonLayoutStrings[id];
        }

        protected internal void AddButtonLayoutString(int id, string layoutString)
        {
            _buttonLayoutStrings[id] = layoutString;
        }
        #endregion
        #endregion

        #region methods

        #region public methods
        /// <summary>
        /// Resets all data of this panel and all children.
        /// </summary>
        /// <param name="sparePictures">Indicates if the pictures resource should not be reset.</param>
        public void Reset(bool sparePictures = false)
        {
            var changedProperties = EnumerateChildren().ToArray();

            IsRecording = false;
            Size = IntegerSize.Zero;
            ConfigurationGuid = Guid.Empty;
            if (LayoutButtons != null)
            {
                for (var i = 0; i < LayoutButtons.Count; i++)
                {
                    LayoutButtons[i] = null;
                }
            }
            if (LayoutButtonPositions != null)
            {
                Array.Clear(LayoutButtonPositions, 0, LayoutButtonPositions.Length);
            }
            if (!sparePictures)
            {
                Pictures.Clear();
            }
            Scopes.Clear();
            Buttons.Clear();
            PageItems.Clear();

            if (_visualLinks.IsValueCreated)
            {
                _visualLinks.Value.Clear();
            }

            OnChanged(new NotifyChangedEventArgs(null, changedProperties));
        }

        public void ChangePanelNumber(int panelNumber)
        {
            Number = panelNumber;

            //OnChanged() needs to be called with both new and original panels in the caller
            OnChanged(new NotifyChangedEventArgs(null, null));
        }
        #endregion

        #region protected methods
        protected override void ReadExpressOverride(ExpressNode node, ulong oldRsn, int oldIndex, DomReadingContext context)
        {
            var attributes = node.Where(childNode => !childNode.IsContainer);
            var containers = node.Where(childNode => childNode.IsContainer);

            var oldGuid = ConfigurationGuid;
            // Process attributes.
            attributes.ForEach(attribute => ReadExpressAttribute(attribute, context));

            // Process containers.
            // If the configuration GUID is different to before, the panel had a new configuration a reset must be performed.
            if (ConfigurationGuid != oldGuid || Rsn != oldRsn)
            {
                foreach (var childObject in EnumerateChildren())
                {
                    var panelButton = childObject as PanelButton;
                    if (panelButton != null)
                    {
                        // Mark the object as hidden. Note that it is important to do this using the property instead of the backing
                        // field directly because the property will force the object to be hidden from the UI.
                        panelButton.Hidden = true;
                    }
                    else
                    {
                        context.RemovedChildren.Add(childObject);
                    }
                }

                IsRecording = false;
                for (var i = 0; i < LayoutButtons.Count; i++)
                {
                    LayoutButtons[i] = null;
                }
                Array.Clear(LayoutButtonPositions, 0, LayoutButtonPositions.Length);
                Scopes.Clear();
                if (ConfigurationGuid != oldGuid)
                {
                    Buttons.Clear();
                    PageItems.Clear();
                }
            }
            // The containers must be processed after the configuration GUID has been reset.
            containers.ForEach(container => ReadExpressContainer(container, context));
        }

        protected override bool ReadExpressContainer(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                case EExpress.PMD_ELEMENT_LIST:
                    ReadScope(node, context);
                    break;
                case EExpress.PMD_PAGEITEMS:
                    ReadPageItems(node, context);
                    break;
                case EExpress.PMD_BUTTON:
                    RemoveLayoutButton(node, context);
                    break;
                default:
                    return base.ReadExpressContainer(node, context);
            }
            return true;
        }

        protected override bool ReadExpressAttribute(ExpressNode node, DomReadingContext context)
        {
            switch (node.Id)
            {
                case EExpress.PMD_SIZE:
                    Size = node.GetValue<IntegerSize>();
                    break;
                case EExpress.PMD_CONFIG_GUID:
                    ConfigurationGuid = node.GetValue<Guid>();
                    break;
                case EExpress.PMD_NUMBER:
                    Number = node.GetValue<int>();
                    break;
                case EExpress.PMD_RECORDING:
                    IsRecording = node.GetValue<bool>();
                    break;
                case EExpress.PMD_SELECT_STYLE:
                    SelectionStyle = node.GetValue<int>();
                    break;
                case EExpress.PMD_ENTRY_MODE:
                    EntryMode = node.GetValue<int>() == 1 ? EntryMode.PinProtected : EntryMode.Normal;
                    break;
                default:
                    return base.ReadExpressAttribute(node, context);
            }
            return true;
        }

        /// <summary>
        ///     Enumerates the object's immediate children.
        /// </summary>
        /// <returns>Returns the immediate children of the object.</returns>
        public override IEnumerable<DomObject> EnumerateChildren()
        {
            var buttons = LayoutButtons.Where(button => button != null);

            foreach (var button in buttons)
                yield return button;
            foreach (var pageItem in PageItems.Values)
                yield return pageItem;
        }
        #endregion

        #region private methods
        private void ReadScope(ExpressNode node, DomReadingContext context)
        {
            var scope = Scopes[node.Index];
            if (scope == null)
            {
                scope = Factory.CreatePanelScope(this);
                Scopes[node.Index] = scope;
            }

            scope.ReadExpress(node, context);

            node.Where(childNode => childNode.IsContainer && childNode.Id == EExpress.PMD_BUTTON)
                .ForEach(childNode => ReadButton(childNode, scope, context));
        }

        private void ReadPageItems(ExpressNode node, DomReadingContext context)
        {
            context.RemovedChildren.AddRange(PageItems.Values);
            foreach (var child in node)
            {
                var pageItem = PageItems[child.Rsn];
                if (pageItem == null)
                {
                    switch (child.Id)
                    {
                        case EExpress.PMD_PAGE_VIEW:
                            pageItem = Factory.CreateViewPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_SCHEDULER:
                            pageItem = Factory.CreateSchedulerPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_PEAKMETER:
                            pageItem = Factory.CreatePeakMeterPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_VLINK:
                            pageItem = Factory.CreateVisualLinkPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_ALARMS:
                            pageItem = Factory.CreateAlarmsPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_IMAGEMAP:
                            pageItem = Factory.CreateImageMapPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_AUDIO_PLAYER:
                            pageItem = Factory.CreateAudioPlayerPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_WEB_BROWSER:
                            pageItem = Factory.CreateWebBrowserPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_STORAGE_LIST:
                            pageItem = Factory.CreateStorageListPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_CLOCK:
                            pageItem = Factory.CreateClockPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_IMAGE:
                            pageItem = Factory.CreateImagePageItem(this);
                            break;
                        case EExpress.PMD_PAGE_EDIT_CONTROL:
                            pageItem = Factory.CreateEditControlPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_TEXT:
                            pageItem = Factory.CreateTextPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_SIGNAL_LIST:
                            pageItem = Factory.CreateSignalListPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_FILTER:
                            pageItem = Factory.CreateFilterPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_SHUFFLE_VIEW:
                            pageItem = Factory.CreateShuffleViewPageItem(this);
                            break;
                        case EExpress.eeExpress_PageItem_GenericList:
                            pageItem = Factory.CreateGenericListViewPageItem(this);
                            break;
                        case EExpress.PMD_PAGE_HMI:
                            // Ignored for now.
                            break;
                        default:
                            pageItem = Factory.CreatePageItem(this);
                            break;
                    }
                    if (pageItem != null)
                    {
                        PageItems[child.Rsn] = pageItem;
                        context.NewChildren.Add(pageItem);
                    }
                }
                else
                {
                    context.RemovedChildren.RemoveAll(item => item.Rsn == pageItem.Rsn);
                }
                if (pageItem != null)
                {
                    pageItem.ReadExpress(child, context);
                }
            }
            context.RemovedChildren.ForEach(pageItem => PageItems.Remove(pageItem.Rsn));
        }

        private void ReadButton(ExpressNode node, PanelScope scope, DomReadingContext context)
        {
            var index = PanelButton.ReadButtonIndex(node);
            if (index < 0)
            {
                return;
            }

            if (index >= LayoutButtons.Count)
            {
                _layoutButtons.AddRange(Enumerable.Range(0, index - LayoutButtons.Count + 1).Select(i => default(PanelButton)));

                var newPositions = new IntegerRect[_layoutButtons.Count];
                Array.Copy(LayoutButtonPositions, newPositions, LayoutButtonPositions.Length);
                LayoutButtonPositions = newPositions;
            }

            PanelButton button = null;
            if (node.Rsn != 0)
            {
                button = Buttons[node.Rsn];
                if (button == null)
                {
                    button = Factory.CreatePanelButton(this, scope);
                    Buttons[node.Rsn] = button;
                    context.NewChildren.Add(button);
                }

                button.ReadExpress(node, context);

                if (button.Position == IntegerRect.Zero)
                {
                    //Don't need to report these as they are only layout,
                    //eg. relative to the last known position
                    button.Position = LayoutButtonPositions[index];
                }
                else
                {
                    LayoutButtonPositions[index] = button.Position;
                }
            }

            if (button == null)
            {
                // The layout button is empty, remove the former button if it's at the same index.
                if (LayoutButtons[index] != null)
                {
                    // This is a special condition. For push buttons, it is possible to press and hold a button so that
                    // its panel button space is left empty (actually, the button won't be deleted but replaced by another empty button).
                    // Releasing the button in an empty space makes the server delete the button.
                    // We want such buttons to be hidden but still be able to release them. To release an object, the server still expects
                    // the RSN to be known. To this end when we have button state that needs to be resent even an empty button is kept internally.
                    // These types of buttons are easily identifiable because they are not in the layout. Therefore, if the new empty button is
                    // at a different position than the old layout button, which is the case here because button is null when we get here, and if the old
                    // layout button is still at the correct place in the layout, the old button must be an invisible button. Remove it
                    // from the UI.
                    // For different scenarios like toggle button but also for picture- and hidden buttons, the we don't have to hide the
                    // button. In such cases the RSN of the layout buttons is preserved, therefore the server does not remove the button if
                    // the empty button is released. And the old button is another button than the new button.
                    var oldLayoutButtonIndex = LayoutButtons[index].ButtonIndex;
                    if ((oldLayoutButtonIndex >= 0 && oldLayoutButtonIndex < LayoutButtons.Count &&
                        LayoutButtons[oldLayoutButtonIndex] != LayoutButtons[index]) ||
                        (oldLayoutButtonIndex < 0 || oldLayoutButtonIndex >= LayoutButtons.Count ||
                        LayoutButtons[oldLayoutButtonIndex] == null || oldLayoutButtonIndex == index))
                    {
                        LayoutButtons[index].Hidden = true;
                    }
                }
                LayoutButtons[index] = null;
                return;
            }

            if (LayoutButtons[index] != null && LayoutButtons[index].ButtonIndex == index)
            {
                LayoutButtons[index].Hidden = true;
            }
            LayoutButtons[index] = button;
            button.Hidden = false;
        }

        private void RemoveLayoutButton(ExpressNode node, DomReadingContext context)
        {
            var index = PanelButton.ReadButtonIndex(node);
            if (index < 0 || index >= LayoutButtons.Count)
            {
                return;
            }

            var layoutButton = LayoutButtons[index];
            if (layoutButton == null)
            {
                return;
            }

            layoutButton.Hidden = true;
            LayoutButtons[index] = null;
        }

        #endregion
        #endregion
    }
}
