/*
 * Exposes the assembly version and a display form of the informational version, building the
 * display string on first read and keeping it in a static field for later reads.
 */
using System;
using System.Reflection;

namespace vsmPanel.Presentation
{
	internal static class CompileTimeSettings
	{
		private static string _versionForDisplay;

		public static readonly TimeSpan PrecisionUpdateInterval = TimeSpan.FromMilliseconds(30);

		public static Version AssemblyVersion
		{
			get { return typeof(CompileTimeSettings).Assembly.GetName().Version; }
		}

		// Return a variant of the informational version which removes the '+...' suffix.
		public static string VersionForDisplay
		{
			get
			{
				if (_versionForDisplay == null)
				{
					string informationalVersion = typeof(CompileTimeSettings).Assembly
						.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
						.InformationalVersion;

					// Cuts at the first '+', so "1.2.3+abc" becomes "1.2.3"; a string with no '+'
					// is returned whole.
					int plusIndex = informationalVersion.IndexOf('+');
					_versionForDisplay = plusIndex < 0 ? informationalVersion : informationalVersion.Substring(0, plusIndex);
				}

				return _versionForDisplay;
			}
		}
	}
}
