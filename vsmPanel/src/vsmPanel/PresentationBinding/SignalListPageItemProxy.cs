/*
 * Adds typed view and use modes and filtering to the signal list page item. ViewMode and UseMode
 * are mapped to enums with fallbacks, and a change to either raises the mapped name. Filters
 * arrive through IFilterable. Applying a filter stores it in CurrentFilter and raises ItemFilter.
 * Removing a filter raises ClearFilter and then clears CurrentFilter.
 */
using System;
using System.ComponentModel;
using vsmPanel.Data;
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    internal sealed class SignalListPageItemProxy : SignalListPageItem, IFilterable
    {
        private FilterContext _currentFilter;

        internal SignalListPageItemProxy(ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }

        public SignalListViewMode SignalListMode
        {
            get
            {
                // A value that SignalListViewMode does not define, such as one past its last
                // member, gives Mixed instead of an undefined enum value.
                return Enum.IsDefined(typeof(SignalListViewMode), ViewMode) ?
                    (SignalListViewMode)ViewMode :
                    SignalListViewMode.Mixed;
            }
        }

        public SignalListPseudoDeviceUseMode SignalListUseMode
        {
            get
            {
                // Undefined use mode values fall back to DragAndDrop.
                return Enum.IsDefined(typeof(SignalListPseudoDeviceUseMode), UseMode) ?
                    (SignalListPseudoDeviceUseMode)UseMode :
                    SignalListPseudoDeviceUseMode.DragAndDrop;
            }
        }

        public FilterContext CurrentFilter
        {
            get
            {
                return _currentFilter;
            }
            private set
            {
                SetProperty(ref _currentFilter, value, "CurrentFilter");
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.PropertyName)
            {
                case "ViewMode":
                    OnPropertyChanged("SignalListMode");
                    break;

                case "UseMode":
                    OnPropertyChanged("SignalListUseMode");
                    break;
            }
        }

        public class ItemFilterEventArgs : EventArgs
        {
            public ItemFilterEventArgs(FilterContext context)
            {
                Context = context;
            }
            public FilterContext Context { get; }

        }

        public event EventHandler<ItemFilterEventArgs> ItemFilter;
        public event EventHandler ClearFilter;

        private void OnItemFilter(FilterContext context)
        {
            ItemFilter?.Invoke(this, new ItemFilterEventArgs(context));
        }

        private void OnClearFilter()
        {
            ClearFilter?.Invoke(this, EventArgs.Empty);
        }


        #region IFilterable
        void IFilterable.ApplyFilter(FilterContext context)
        {
            // CurrentFilter is set before the event, so ItemFilter handlers already see the new
            // context through the property.
            CurrentFilter = context;

            OnItemFilter(context);
        }

        void IFilterable.RemoveFilter()
        {
            // The event fires while CurrentFilter still holds the old filter, which is cleared
            // only after the handlers return.
            OnClearFilter();
            CurrentFilter = null;
        }

        /// <summary>
        /// Explicitly implemented to pass the base FilterRsn through the interface.
        /// </summary>
        ulong IFilterable.FilterRsn
        {
            get { return base.FilterRsn; }
        }
        #endregion
    }
}
