using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Dom;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls;
using vsmPanel.Presentation.Controls.GenericList;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;

namespace vsmPanel.PresentationBinding
{
    public sealed partial class GenericListViewPageItemProxy : GenericListPageItem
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
            ViewModel.UpdateGenericList(new DomGenericList(this));
            ViewModel.ProxyServer = new RemoteServerGenericList(this);
        }

        /// <summary>
        /// Every read of the server's columns and rows is handed to the view model.
        /// </summary>
        protected override void OnChanged(NotifyChangedEventArgs e)
        {
            base.OnChanged(e);
            ViewModel?.UpdateGenericList(new DomGenericList(this));
        }
    }
}
