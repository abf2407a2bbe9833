/*
 * Wraps a panel for binding. It mirrors the children reported through OnChanged into an observable
 * collection, caches button flow layouts by id, and turns base property changes into notifications
 * for the properties derived from them. Adding or removing a child raises HasContents through the
 * collection's change event. Button proxies among the children are watched so that
 * HasBlinkingElements follows their IsBlinking. The toolkit generates HasBlinkingElements from the
 * field at the end of the class, which is why the class is partial.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Data;
using vsmPanel.Dom;
using vsmPanel.Layout;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Controls.Wpf;

namespace vsmPanel.PresentationBinding
{
    public partial class PanelProxy : Panel
    {
        private readonly ObservableCollectionEx<DomObject> _children =
            new ObservableCollectionEx<DomObject>();

        /// <summary>
        /// Keyed by button layout id and filled lazily by GetButtonFlowLayout.
        /// </summary>
        private readonly IDictionary<int, FlowLayout> _flowLayouts =
            new ReferenceHash<int, FlowLayout>();

        internal PanelProxy(ProxyFactory factory, byte s101Identifier, int panelNumber) :
            base(factory, s101Identifier, panelNumber)
        {
            _children.CollectionChanged += OnChildrenChanged;
        }

        /// <summary>
        /// Any change to the children, including the AddRange and Remove calls in OnChanged, can
        /// change HasContents, so bindings are told to read it again.
        /// </summary>
        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnPropertyChanged("HasContents"); // needed in panel preview
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // HasContents depends on ConfigurationGuid and Size, and Width and Height read Size,
            // so a change to either also raises the names derived from it.
            switch (e.PropertyName)
            {
                case "Size":
                case "ConfigurationGuid":
                    base.OnPropertyChanged("HasContents");
                    break;
            }

            if (e.PropertyName == "Size")
            {
                base.OnPropertyChanged("Width");
                base.OnPropertyChanged("Height");
            }
        }

        public IList<DomObject> Children
        {
            get
            {
                return _children;
            }
        }

        public double Width
        {
            get
            {
                return Size.Width;
            }
        }

        public double Height
        {
            get
            {
                return Size.Height;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the panel has contents. This
        /// property is true when the <see cref="Panel"/> has a configuration
        /// assigned and at least one <see cref="DomObject"/> is created
        /// or the either Width or Height is non-zero.
        /// </summary>
        public bool HasContents
        {
            get
            {
                // Example: a panel with a configuration, no children and a zero Size gives false.
                // The same panel with any nonzero size gives true.
                if (ConfigurationGuid == Guid.Empty)
                    return false;

                return Children.Any() || Size != IntegerSize.Zero;
            }
        }

        public FlowLayout GetButtonFlowLayout(int id)
        {
            // When no layout is cached, it is parsed from the button's layout string and stored. A
            // null string caches nothing, so each later call tries again and returns null.
            var flowLayout = _flowLayouts[id];

            if (flowLayout == null)
            {
                var layoutString = GetButtonLayoutString(id);

                if (layoutString != null)
                {
                    flowLayout = new FlowLayout(layoutString);
                    _flowLayouts[id] = flowLayout;
                }
            }

            return flowLayout;
        }

        protected override void OnChanged(NotifyChangedEventArgs e)
        {
            base.OnChanged(e);

            var newChildren = e.NewChildren;
            var removedChildren = e.RemovedChildren;

            if (newChildren != null && newChildren.Any())
            {
                _children.AddRange(newChildren);

                // Only button proxies are subscribed. The OR lets a blinking child set the flag,
                // but these handlers do not clear it.
                foreach (var buttonProxy in newChildren.OfType<PanelButtonProxy>())
                {
                    buttonProxy.PropertyChanged += buttonProxy_PropertyChanged;
                    HasBlinkingElements |= buttonProxy.IsBlinking;
                }
            }

            if (removedChildren != null && removedChildren.Any())
            {
                foreach (var child in removedChildren)
                {
                    // Unsubscribing before removal stops a removed button from changing
                    // HasBlinkingElements later.
                    if (child is PanelButtonProxy buttonProxy)
                        buttonProxy.PropertyChanged -= buttonProxy_PropertyChanged;
                    _children.Remove(child);
                }
            }
        }

        /// <summary>
        /// The server sent the picture of this number again: the buttons showing it drop their
        /// cached bitmap, and Changed makes the image maps copy the new one onto their regions.
        /// </summary>
        internal void OnPictureChanged(int number)
        {
            foreach (var buttonProxy in _children.OfType<PanelButtonProxy>().Where(button => button.Picture == number))
                buttonProxy.OnPictureChanged();

            // Both lists are null, so this class's override adds and removes nothing, and only the
            // base change handling does any work.
            OnChanged(new NotifyChangedEventArgs(null, null));
        }

        private void buttonProxy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast relies on OnChanged subscribing only PanelButtonProxy instances.
            var button = (PanelButtonProxy)sender;

            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (e.PropertyName == "IsBlinking")
                HasBlinkingElements |= button.IsBlinking;
        }

        [ObservableProperty]
        private bool _hasBlinkingElements;
    }
}
