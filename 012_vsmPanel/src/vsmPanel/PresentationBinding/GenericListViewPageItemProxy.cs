using CommunityToolkit.Mvvm.ComponentModel;
using vsmPanel.Data.FlowStateView;
using vsmPanel.Dom;
using vsmPanel.Lib.Drawing;
using vsmPanel.Presentation.Controls;
using vsmPanel.Presentation.Controls.GenericList.ViewModel;
using vsmPanel.Services;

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
        /// Sets GenericListPageItem before loading an empty list, then wires a sink that only
        /// traces list actions instead of sending them to a server.
        /// </summary>
        public void CreateViewModel()
        {
            ViewModel = new GenericListViewModel {GenericListPageItem = this};
            ViewModel.UpdateGenericList(new FlowStateList());
            ViewModel.ProxyServer = new ServerDummy();
        }

        private class ServerDummy : IServerGenericList
        {
            public void Send(GenericListActionMessage message)
            {
                DebugOut.TraceLine(
                    $"rsn: {message.Rsn}, row: {message.RowId}, col: {message.ColumnId}, action: {message.Action}, val: {message.Value}");
            }
        }
    }
}
