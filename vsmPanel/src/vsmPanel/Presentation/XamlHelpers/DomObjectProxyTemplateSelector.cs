/*
 * Gives PanelButtonProxy items the button template found by a component resource key. Every other
 * item, or a lookup result that is not a DataTemplate, is left to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using vsmPanel.Dom;
using vsmPanel.PresentationBinding;

namespace vsmPanel.Presentation.XamlHelpers
{
	public class DomObjectProxyTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			DomObject domItem = item as DomObject;
			DataTemplate dataTemplate = null;

			if (item != null && (element != null))
			{
				ResourceKey key = null;

				if (domItem is PanelButtonProxy)
				{
					// Every PanelButtonProxy maps to the same buttonBaseTemplate key, whatever
					// that proxy holds.
					key = GetButtonProxyTemplateKey((PanelButtonProxy)domItem);
				}

				if (key != null)
				{
					// The 'as' cast turns a resource that is not a DataTemplate into null, so the
					// fallback below applies; a missing key still makes FindResource throw.
					dataTemplate = element.FindResource(key) as DataTemplate;
				}
			}

			if (dataTemplate == null)
			{
				// The base DataTemplateSelector returns null.
				dataTemplate = base.SelectTemplate(item, container);
			}

			return dataTemplate;
		}

		private ResourceKey GetButtonProxyTemplateKey(PanelButtonProxy proxy)
		{
			return new ComponentResourceKey(typeof(PanelButtonProxy), "buttonBaseTemplate");
		}
	}
}
