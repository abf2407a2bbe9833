/*
 * Maps each page item proxy type to a container style, found by key through the container's
 * resource lookup. The tests run top to bottom and return on the first match, so an item matching
 * several types gets the earliest one's style. Null items, containers that are not
 * FrameworkElements and unmatched types fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using vsmPanel.PresentationBinding;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class DomObjectProxyStyleSelector : StyleSelector
	{
		public override Style SelectStyle(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;

			if (item != null && (element != null))
			{
				if (item is PanelButtonProxy)
				{
					// FindResource throws if the key cannot be found, so every key below must
					// exist in scope for its container.
					return (Style)element.FindResource("panelButtonProxyContainerStyle");
				}

				if (item is AudioPlayerPageItemProxy)
				{
					return (Style)element.FindResource("audioPlayerPageItemProxyContainerStyle");
				}

				if (item is ImageMapPageItemProxy)
				{
					return (Style)element.FindResource("imageMapPageItemProxyContainerStyle");
				}

				if (item is AlarmsPageItemProxy)
				{
					return (Style)element.FindResource("alarmsPageItemProxyContainerStyle");
				}

				if (item is VisualLinkPageItemProxy)
				{
					return (Style)element.FindResource("visualLinkPageItemProxyContainerStyle");
				}

				if (item is ViewPageItemProxy)
				{
					return (Style)element.FindResource("viewPageItemProxyContainerStyle");
				}

				if (item is SchedulerPageItemProxy)
				{
					return (Style)element.FindResource("schedulerPageItemProxyContainerStyle");
				}

				if (item is PpmPageItemProxy)
				{
					// This key's name differs from the type name, so a change to either one must
					// keep the two matched.
					return (Style)element.FindResource("peakMeterPageItemProxyContainerStyle");
				}

				if (item is WebBrowserPageItemProxy)
				{
					return (Style)element.FindResource("webBrowserPageItemProxyContainerStyle");
				}

				if (item is StorageListPageItemProxy)
				{
					return (Style)element.FindResource("storageListPageItemProxyContainerStyle");
				}

				if (item is ClockPageItemProxy)
				{
					return (Style)element.FindResource("clockPageItemProxyContainerStyle");
				}

				if (item is ImagePageItemProxy)
				{
					return (Style)element.FindResource("imagePageItemProxyContainerStyle");
				}

				if (item is EditControlPageItemProxy)
				{
					return (Style)element.FindResource("editControlPageItemProxyContainerStyle");
				}

				if (item is TextPageItemProxy)
				{
					return (Style)element.FindResource("textPageItemProxyContainerStyle");
				}

				if (item is SignalListPageItemProxy)
				{
					return (Style)element.FindResource("signalListPageItemProxyContainerStyle");
				}

				if (item is FilterPageItemProxy)
				{
					return (Style)element.FindResource("filterPageItemProxyContainerStyle");
				}

				if (item is ShufflePageItemProxy)
				{
					return (Style)element.FindResource("shufflePageItemProxyContainerStyle");
				}

				if (item is GenericListViewPageItemProxy)
				{
					return (Style)element.FindResource("genericListViewPageItemProxyContainerStyle");
				}

				// Tested last so that any type instance of PageItemProxy without its own branch
				// still gets the general container style.
				if (item is PageItemProxy)
				{
					return (Style)element.FindResource("pageItemProxyContainerStyle");
				}
			}

			// The base StyleSelector returns null, which leaves the container's default style in
			// place.
			return base.SelectStyle(item, container);
		}
	}
}
