using vsmPanel.Dom;
using vsmPanel.Presentation.Controls;

namespace vsmPanel.PresentationBinding
{
    /// <summary>
    /// Exposes a shuffle view model for binding; it stays null until CreateViewModel is called.
    /// </summary>
    public sealed class ShufflePageItemProxy : ShuffleViewPageItem
    {
        private ShuffleViewModel _viewModel;

        internal ShufflePageItemProxy(
            ProxyFactory factory, PanelProxy panel) :
            base(factory, panel)
        {
        }

        public ShuffleViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            private set
            {
                SetProperty(ref _viewModel, value, "ViewModel");
            }
        }

        public void CreateViewModel()
        {
            // Each call replaces the model with a new one that sends takes to the control server.
            ViewModel = new ShuffleViewModel()
            {
                PageItem = this,
                ServerProxy = new RemoteServerShuffle(this)
            };
        }

        /// <summary>
        /// The view model rebuilds its matrices when told the page item's content was replaced,
        /// as after every read of the server's signal groups.
        /// </summary>
        protected override void OnChanged(NotifyChangedEventArgs e)
        {
            base.OnChanged(e);
            OnPropertyChanged(nameof(ShuffleViewModel.PageItem));
        }
    }
}
