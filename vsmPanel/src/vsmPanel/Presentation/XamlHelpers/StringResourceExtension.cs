/*
 * A XAML markup extension that returns the application resource string for Key when the markup is
 * read, and an empty string when the key fails IsVisible.
 */
using System;
using System.Windows.Markup;
using vsmPanel.Lib.Extensions;
using vsmPanel.Properties;

namespace vsmPanel.Presentation.XamlHelpers
{
	[MarkupExtensionReturnType(typeof(string))]
	public class StringResourceExtension : MarkupExtension
	{
		public string Key { get; set; }

		public string Value
		{
			// ResourceManager.GetString returns null for a key that is not in the table, so an
			// unknown key yields null rather than an empty string.
			get { return Key.IsVisible() ? Resources.ResourceManager.GetString(Key) : string.Empty; }
		}

		public StringResourceExtension()
		{
		}

		public StringResourceExtension(string resourceKey)
		{
			Key = resourceKey;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return Value;
		}

		public override string ToString()
		{
			return Key + ": \"" + Value + "\"";
		}
	}
}
