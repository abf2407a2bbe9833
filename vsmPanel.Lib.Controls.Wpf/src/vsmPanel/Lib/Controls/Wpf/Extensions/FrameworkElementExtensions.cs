/*
 * Gives code-behind shortcuts for bindings that would otherwise be written in XAML.
 * SetTemplateBinding binds a property to the templated parent, so it resolves only for an element
 * inside a control template. SetSelfBinding binds to another property of the same element, and
 * ClearBinding removes a binding set on a property.
 */
using System.Windows;
using System.Windows.Data;

// https://www.wpf-tutorial.com/misc/extension-methods-pt1-dependencyobject/

namespace vsmPanel.Lib.Controls.Wpf.Extensions
{
	public static class FrameworkElementExtensions
	{
		public static void SetTemplateBinding(this FrameworkElement element, DependencyProperty dp, string path)
		{
			element.SetBinding(dp, new Binding(path)
			{
				RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
			});
		}

		public static void SetSelfBinding(this FrameworkElement element, DependencyProperty dp, string path)
		{
			element.SetBinding(dp, new Binding(path)
			{
				RelativeSource = new RelativeSource(RelativeSourceMode.Self)
			});
		}

		public static void ClearBinding(this FrameworkElement element, DependencyProperty dp)
		{
			BindingOperations.ClearBinding(element, dp);
		}
	}
}
