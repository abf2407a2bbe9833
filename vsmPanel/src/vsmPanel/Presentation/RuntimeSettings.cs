/*
 * Holds process-wide settings in a lazily created single instance, with Opacity starting at 1 and
 * every other setting at its type default. Nesting is derived from RunMode, and setting a parent
 * process id or nested device GUID marks the run as nested.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace vsmPanel.Presentation
{
	class RuntimeSettings
	{
		public static RuntimeSettings Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new RuntimeSettings();
				}

				return s_instance;
			}
		}

		public bool SingleServerMode { get; set; }

		public bool FixDaylightSavingsTimeOffset { get; set; }

		public RunMode RunMode { get; set; }

		public string MediaVisualPlaybackDevice { get; set; }

		public bool IsManualHostSelectionEnabled { get; set; }

		public bool IsTouchModeEnabled { get; set; }

		public bool IsDiscoverable { get; set; }

		public bool IsLocalSettingsEnabled { get; set; }

		public bool IsAnimationEnabled { get; set; }

		public bool IsNested
		{
			get
			{
				return RunMode == RunMode.Nested || RunMode == RunMode.Hidden;
			}
			// Assigning any value, true or false, sets RunMode to Nested unless it is Hidden,
			// which already counts as nested.
			set
			{
				if (RunMode != RunMode.Hidden)
				{
					RunMode = RunMode.Nested;
				}
			}
		}

		public int ParentProcessId
		{
			get
			{
				return _parentProcessId;
			}
			set
			{
				_parentProcessId = value;
				IsNested = true;
			}
		}

		public Guid NestedDeviceGuid
		{
			get
			{
				return _nestedDeviceGuid;
			}
			set
			{
				_nestedDeviceGuid = value;
				IsNested = true;
			}
		}

		public Process ParentProcess
		{
			get
			{
				// Null when no parent id was set or the lookup throws, for example because that
				// process is no longer running; each call looks the process up anew.
				Process parentProcess = null;

				if (ParentProcessId != 0)
				{
					try
					{
						parentProcess = Process.GetProcessById(ParentProcessId);
					}
					catch
					{
					}
				}

				return parentProcess;
			}
		}

		public bool SuppressCommTrace { get; set; }

		public bool LogXml { get; set; }

		public Mutex SessionMutex { get; set; }

		public double Opacity { get; set; }

		public bool IsTopMostWindow { get; set; }

		public int? SessionNumber { get; set; }

		RuntimeSettings()
		{
			Opacity = 1d;
		}

		static RuntimeSettings s_instance;
		int _parentProcessId;
		Guid _nestedDeviceGuid;
	}
}
