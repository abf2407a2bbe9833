using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Data.FlowStateView;
using vsmPanel.Dom;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.PresentationBinding
{
    public sealed partial class GenericListViewPageItemProxy : PageItem
    {
        [ObservableProperty] private GenericListViewModel? _viewModel;

        internal GenericListViewPageItemProxy(ProxyFactory factory, PanelProxy panel) : base(factory, panel)
        {
            // Black foreground is the default for list views.
            ForegroundColor = ColorArgb.Black;
        }

        /// <summary>
        /// Sets GenericListPageItem before loading the list, then wires the sink that sends list
        /// actions to the control server.
        /// </summary>
        public void CreateViewModel()
        {
            ViewModel = new GenericListViewModel {GenericListPageItem = this};
            ViewModel.UpdateGenericList(new FlowStateList());
            ViewModel.ProxyServer = new RemoteServerGenericList(this);
        }
    }
}
