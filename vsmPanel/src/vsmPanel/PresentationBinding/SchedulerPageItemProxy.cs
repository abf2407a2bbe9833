/*
 * Exposes the scheduler page item's view type and view state strings as a typed view type and a
 * view-only flag.
 */
using System;
using System.ComponentModel;
using vsmPanel.Dom;

namespace vsmPanel.PresentationBinding
{
    public class SchedulerPageItemProxy : SchedulerPageItem
    {
        private SchedulerViewType? _viewType;

        internal SchedulerPageItemProxy(ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }

        public SchedulerViewType ViewType
        {
            get
            {
                // Parsed on the first read and cached. Case is ignored, and a null string or text
                // that matches no name gives Task.
                if (_viewType == null)
                {
                    _viewType =
                        Enum.TryParse<SchedulerViewType>(ViewTypeString, true, out var viewType) ?
                            viewType : SchedulerViewType.Task;
                }

                return (SchedulerViewType)_viewType;
            }
        }

        public bool IsViewOnly
        {
            get
            {
                // The comparison is exact and case sensitive, so "viewonly" gives false.
                return ViewStateString == "ViewOnly";
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // ReSharper disable once ConvertIfStatementToSwitchStatement
            if (e.PropertyName == "ViewTypeString")
            {
                // Force re-evaluation:

                _viewType = null;
                // Clearing the cache first makes the next read of ViewType parse the new string.
                OnPropertyChanged("ViewType");
            }
        }
    }
}
