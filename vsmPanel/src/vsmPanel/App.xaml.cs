using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using Lanrotor.Common.Validation;
using vsmPanel.Services;
using vsmPanel.Core;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Interop;
using vsmPanel.Presentation;
using vsmPanel.Presentation.Dialogs;
using ScreenTools = vsmPanel.Presentation.WindowsForms.ApplicationTools; // for portability to .net5.0

namespace vsmPanel
{
	public partial class App : Application
	{
		#region Private Members
		DispatcherTimer _reconnectTimer;
		DispatcherTimer _nestedTimer;
		Mutex _nestedMutex;
		TouchModeConfig _touchModeConfig;
		#endregion

		#region Properties
		public static new App Current
		{
			get
			{
				return (App)Application.Current;
			}
		}
		#endregion

		#region Methods

		#region Top-Level

		protected override void OnStartup( StartupEventArgs e )
		{
			AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
			base.OnStartup( e );

			//
			//  Load the machine wide and user settings from disk
			//
			bool machineWideSettings;
			if ( !Kernel.LoadSettings( out machineWideSettings ) )
			{
				MessageBox.Show( vsmPanel.Properties.Resources.NoGuidError, vsmPanel.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error );
				Shutdown();
				return;
			} 
			
			//
			//  Determine what mode we will de running in.
			//
			var renderCapability = RenderCapability.Tier >> 16;
			RuntimeSettings.Instance.IsAnimationEnabled = renderCapability >= 2;

			// Must run after LoadSettings, because the switches overwrite values that were just
			// loaded. Must run before the session checks, because "session", "key", "parent" and
			// "hidden" all decide what happens next.
			if ( !ParseCommandLine( machineWideSettings ) )
			{
				Shutdown();
				return;
			}

			// Set only after parsing, so that the "suppresscommtrace" switch takes effect.
			DebugOut.Suppress = RuntimeSettings.Instance.SuppressCommTrace;

			//
			//  Detect if we are on a lanrotor server LAN or not.  If so, enable manual host selection.
			//
			var domainName = System.Environment.UserDomainName.ToLower();
            // The domain name is lowercased first, so this matches the domain with or without
            // ".local" and with or without a trailing dot, in any case.
            if ( domainName == "lanrotor" || domainName == "lanrotor.local" || domainName == "lanrotor.local." || domainName == "lanrotor." )
				RuntimeSettings.Instance.IsManualHostSelectionEnabled = true;

			//
			//  If host is set to "localhost", then assume Single Server Mode
			//
			if ( UserSettings.Instance.Host.EqualsNoCase( "localhost" ) || UserSettings.Instance.Host.EqualsNoCase( "127.0.0.1" ) )						  
				RuntimeSettings.Instance.SingleServerMode = true;

			//
			//  If running hidden, we've executed in the context we needed and can exit.
			//
			if ( RuntimeSettings.Instance.RunMode == RunMode.Hidden )
			{
				// RunHidden blocks until the parent process exits. The app then shuts down without
				// validating a session, creating the kernel or showing a window.
				RunHidden();
				Shutdown();
				return;
			}

			//
			//  Validate session if it was passed to us
			//
			if ( !ValidateSession() )
			{
				Shutdown();
				return;
			}

			//
			//  Create remote session identifier
			//
			var session = new Remote.GuidSession( Kernel.DeviceGuid, RuntimeSettings.Instance.SessionNumber.Value );
			if ( RuntimeSettings.Instance.IsNested )
			{
				if ( !InitializeNested() )
				{
					Shutdown();
					return;
				}
				// we only have to change the GUID made for nested display panels from requests to the server
				if ( RuntimeSettings.Instance.NestedDeviceGuid != Guid.Empty ) 
				{
					// Nested panels identify themselves to the server by the key passed from the
					// launcher, with session 0, not by the device GUID and session number.
					session = new Remote.GuidSession( RuntimeSettings.Instance.NestedDeviceGuid, 0 );
				}
			}

			//
			//  Create the kernel that powers this app and hook up the bits that need binding from here.
			//
			Kernel.Create( UserSettings.Instance.MainPanelNumber, _touchModeConfig, Dispatcher );
			var kernel = Kernel.Instance;
			kernel.RemoteConfigurationStateChanged += Kernel_RemoteConfigurationStateChanged;

			//
			//  Kick of the connection
			//
			if ( UserSettings.Instance.Host.IsVisible() )
				kernel.Connector.ConnectAsync( UserSettings.Instance.Hosts, session, RuntimeSettings.Instance.SingleServerMode );

			//
			//  Start the reconnect timer
			//
			_reconnectTimer = new DispatcherTimer( TimeSpan.FromSeconds( 7 /*seconds*/ ), DispatcherPriority.Background, ( _, __ ) => Kernel.Instance.Connector.Poke(), Dispatcher );

			//
			//  Set window style if we're not hidden.
			//
			ScreenTools.Startup();

			//
			//  Show MainWindow.  MainWindow handles poking the Kernel for session, so it must be showned after Kernel is created.
			//
			var mainWindow = new Presentation.MainWindow();
			mainWindow.Show();
		}

		/// <summary>
		/// Claims a machine-wide named mutex, "Global\vsmPanel::Session{n}", so that no two panels
		/// share a session number. Explicit numbers must lie in 1..255. Session 0 is accepted only
		/// for nested instances, and those share it without a mutex. When no number is given, a
		/// non-nested instance takes the first free number from 256 to 65535. Returns false, after
		/// showing a message, when no session can be used.
		/// </summary>
		bool ValidateSession()
		{
			//
			//  Validate or find a single, unique session number
			//
			if ( RuntimeSettings.Instance.SessionNumber.HasValue )
			{
				var sessionNumber = RuntimeSettings.Instance.SessionNumber.GetValueOrDefault();
				if ( sessionNumber > 0 && sessionNumber < 256 )
				{
					Mutex mutex = null;
					try
					{
						mutex = new Mutex( false, "Global\\" + String.Format( "vsmPanel::Session{0}", RuntimeSettings.Instance.SessionNumber ) );
						// Waits up to one second for the current holder of this explicit number to
						// release it.
						if ( mutex.WaitOne( 1000 /*ms*/ ) )
							RuntimeSettings.Instance.SessionMutex = mutex;
					}
					catch ( AbandonedMutexException /*ignore*/ )
					{
						RuntimeSettings.Instance.SessionMutex = mutex;
					}
					catch ( Exception )
					{
						//ignore
					}

					if ( RuntimeSettings.Instance.SessionMutex == null )
					{
						MessageBox.Show( String.Format( "A vsmPanel with session number {0} could not be created. The number is possibly already in use.", RuntimeSettings.Instance.SessionNumber ), vsmPanel.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error );
						// Only this failure path disposes the local mutex. On success, ownership
						// passes to RuntimeSettings.SessionMutex, which is released in OnExit or
						// in the crash handler.
						mutex?.Dispose();
						return false;
					}
				}
				else if ( sessionNumber == 0 && RuntimeSettings.Instance.IsNested )
				{
					//
					//  All nested+0 instances can share for session (0)
					//
				}
				else if ( sessionNumber == 0 && RuntimeSettings.Instance.IsNested == false )
				{
					MessageBox.Show( "Only vsmPanels started by vsmStudio can have a session number of 0.", vsmPanel.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error );
					return false;
				}
				else
				{
					MessageBox.Show( "Session number must be positive and smaller than 256.", vsmPanel.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error );
					return false;
				}
			}
			else
			{
				if ( !RuntimeSettings.Instance.IsNested ) // if nested, leave session number = 0 for discoverability
				{
					//
					//  If session is not specified, search for an available one in our range.
					//
					for ( var session = 256; session <= 65535; session++ )
					{
						Mutex mutex = null;
						try
						{
							mutex = new Mutex( false, "Global\\" + String.Format( "vsmPanel::Session{0}", session ) );
							if ( mutex.WaitOne( 0 ) )
								RuntimeSettings.Instance.SessionMutex = mutex;
						}
						catch ( AbandonedMutexException /*ignore*/ )
						{
							RuntimeSettings.Instance.SessionMutex = mutex;
						}
						catch ( Exception )
						{
							//ignore
						}
						if ( RuntimeSettings.Instance.SessionMutex != null )
						{
							RuntimeSettings.Instance.SessionNumber = session;
							break;
						}
						else if ( mutex != null )
							mutex.Dispose();
					}
				}
				if ( RuntimeSettings.Instance.SessionMutex == null && !RuntimeSettings.Instance.IsNested )
				{
					MessageBox.Show( "Could not acquire a session mutex. Please contact support.", vsmPanel.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error );
					return false;
				}
			}

			// A nested instance with no number given ends up here with session 0.
			RuntimeSettings.Instance.SessionNumber = RuntimeSettings.Instance.SessionNumber ?? 0;
			return true;
		}

		protected override void OnExit( ExitEventArgs e )
		{
			// Kernel.Release runs before the session mutex is released, so another instance cannot
			// claim this session while the connection is still being torn down.
			base.OnExit( e );
			//
			//  Release kernel objects
			// 
			Kernel.Release();

			//
			//  Release session mutex
			//
			if ( RuntimeSettings.Instance.SessionMutex != null )
			{
				// ReleaseMutex must run on the thread that acquired the mutex, which is the UI
				// thread that ran OnStartup.
				RuntimeSettings.Instance.SessionMutex.ReleaseMutex();
				RuntimeSettings.Instance.SessionMutex.Dispose();
				RuntimeSettings.Instance.SessionMutex = null;
			}

			//
			//  Save settings
			//
			if ( RuntimeSettings.Instance.IsNested )
			{
				NestedSettings.Save();
				if ( _nestedMutex != null )
					Tools.Try( () => _nestedMutex.Close() );
			}

			// The log thread runs until released; releasing it writes out the last batch.
			Log.Release();
		}

		/// <summary>
		/// Writes a crash report to the log and to a file on the desktop, then frees the session
		/// number so a restart can claim it again. Every failure is swallowed, because throwing
		/// from this handler would hide the original exception.
		/// </summary>
		static void AppDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			try
			{
				var date = DateTime.Now;
				var msgInfo = new System.Text.StringBuilder()
					.AppendLine( $"Product: vsmPanel {CompileTimeSettings.VersionForDisplay}" )
					.AppendLine( $"Date: {date:yyyy-MM-dd HH:mm:ss}" )
					.AppendLine( "Exception:" )
					.Append( e.ExceptionObject )
					.ToString();

				Log.Write( "Fatal Error: {0}", msgInfo );
				Log.Release();
				// The minutes in the file name use '-' because ':' is not allowed in Windows file
				// names. Example: <CrashFileName>.2024-03-05 14-07.log.
				File.WriteAllText( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.DesktopDirectory ), $"{vsmPanel.Properties.Resources.CrashFileName}.{date:yyyy-MM-dd HH-mm}.log" ), msgInfo );

				//
				//  Release session mutex
				//
				if ( RuntimeSettings.Instance.SessionMutex != null )
				{
					RuntimeSettings.Instance.SessionMutex.ReleaseMutex();
					RuntimeSettings.Instance.SessionMutex.Dispose();
					RuntimeSettings.Instance.SessionMutex = null;
				}
			}
			catch { }
		}

		void Kernel_RemoteConfigurationStateChanged( object sender, Kernel.RemoteConfigurationStateChangedArgs e )
		{
			// A nested panel exits once its remote configuration is unloaded.
			if ( e.State == Kernel.ConfigurationState.Unloaded && RuntimeSettings.Instance.RunMode == RunMode.Nested )
				Shutdown();
		}

		/// <summary>
		/// Shows the configuration dialog, opened on a clone of the user settings. Admin rights are
		/// checked first so the dialog knows what it may change.
		/// </summary>
		bool ConfigureUserSettings( bool hasMachineWideSettings )
		{
            bool hasAdminPriv;
            using ( var smgr = new SecurityManager() )
				hasAdminPriv = smgr.CheckForAdminPrivilege( true );

			//
			//  Display ConfigurationDialog
			//
			var dlg = new ConfigurationDialog();
			dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			dlg.Settings = UserSettings.Clone();
			dlg.HasAdminPrivilege = hasAdminPriv;
			dlg.HasMachineWideSettings = hasMachineWideSettings;
			return dlg.ShowDialog() == true;
		}

		/**
		 *  Parse command for @arg switches.  We need to do this before our main window because we need them
		 *  to decide which kind of window to show.
		 */
		bool ParseCommandLine( bool isMachineWideSettings )
		{
			bool config = false;
			bool useTouchModeConfig = false;

			// Switches look like "-name" or "/name=value". Dropping the first character and
			// splitting on '=' gives arg[0] as the name and arg[1] as the value when one is
			// present.
			foreach ( var arg in Environment.GetCommandLineArgs()
				.Skip( 1 )
				.Where( arg => arg.Length > 1 ) // must be larger that '-' or '/' to have chars to process
				.Where( arg => arg.StartsWith( "-" ) || arg.StartsWith( "/" ) ) // only consider those that start with '-' or '/'
				.Select( arg => arg.Substring( 1 ).Split( '=' ) ) )
			{
				// The names in this switch are matched case-insensitively. Names not listed here
				// go to ProcessCommandLineSwitch, where matching is case-sensitive (for example
				// "desktopArea").
				switch ( arg[ 0 ].ToLower() )
				{
					case "config":
					case "configure":
						config = true;
						break;

					case "singleserver":
						RuntimeSettings.Instance.SingleServerMode = true;
						break;

					case "nocursor":
						UserSettings.Instance.IsFullScreenMouseCursorVisible = false;
						break;

					case "fixdst":
						RuntimeSettings.Instance.FixDaylightSavingsTimeOffset = true;
						break;

					case "hidden":
						RuntimeSettings.Instance.RunMode = RunMode.Hidden;
						break;

					case "enablemanualhostselection":
						RuntimeSettings.Instance.IsManualHostSelectionEnabled = true;
						break;

					case "touchmode":
						useTouchModeConfig = true;
						break;

					case "localsettings":
						RuntimeSettings.Instance.IsLocalSettingsEnabled = true;
						break;

					case "discoverable":
						RuntimeSettings.Instance.IsDiscoverable = true;
						break;

					case "topmost":
						RuntimeSettings.Instance.IsTopMostWindow = true;
						break;

                    case "lowprofile":
						// sets 'IsAnimationEnabled' to FALSE
						RuntimeSettings.Instance.IsAnimationEnabled = false;
						break;

                    case "demo":
						RuntimeSettings.Instance.RunMode = RunMode.Demo;
						break;

					case "suppresscommtrace":
						RuntimeSettings.Instance.SuppressCommTrace = true;
						break;

					case "logxml":
						RuntimeSettings.Instance.LogXml = true;
						break;

					default:
						// Requires a value after '='. Tools.Try keeps a bad value, such as an
						// invalid GUID or a non-numeric opacity, from stopping startup.
						if ( arg.Length >= 2 )
							Tools.Try( () => ProcessCommandLineSwitch( arg ) );
						break;
				}
			}

			bool result = true;
			// The dialog is skipped for nested and touch-mode runs. A cancelled dialog makes
			// startup shut down.
			if ( config && !RuntimeSettings.Instance.IsNested && !useTouchModeConfig )
				result = ConfigureUserSettings( isMachineWideSettings );

			//
			//  readonly settings
			//
			if ( useTouchModeConfig && LoadTouchModeConfig() )
			{
				// The touch-mode settings apply only when the touch-mode config file loaded
				// successfully, and they override any switches given earlier.
				RuntimeSettings.Instance.IsTouchModeEnabled = true;
				RuntimeSettings.Instance.IsDiscoverable = true;
				UserSettings.Instance.IsFullScreen = true;
				UserSettings.Instance.IsFrameless = false;
				UserSettings.Instance.IsFullScreenMouseCursorVisible = false;
				UserSettings.Instance.IsFullScreenToolbarEnabled = false;
			}

			return result;
		}

		/**
		 *  These should work for others as well.
		 */
		void ProcessCommandLineSwitch( string[] arg )
		{
			var switchType = arg[ 0 ];
			if ( switchType == "id" )
			{
				var panelNumber = arg[ 1 ].ToInteger( 0 );
				UserSettings.Instance.MainPanelNumber = panelNumber;
			}
			else if ( switchType == "log" )
			{
				// The handler is attached before the log file is created, so errors writing the
				// trace file are ignored from the start.
				Log.Instance.Error += ( _, e ) => { }; // Ignore trace log file errors.
				Log.Create( arg[ 1 ] );
			}
			else if ( switchType == "host" )
			{
				var host = arg[ 1 ];
				UserSettings.Instance.Host = host;
			}
			else if ( switchType == "screen" )
			{
				var main = UserSettings.Instance.MainWindowPosition;
				var screenIndex = arg[ 1 ].ToInteger( 0 );
				var newMain = ScreenTools.MoveToScreen( main, screenIndex );
				UserSettings.Instance.MainWindowPosition = newMain;
			}
			else if ( switchType == "desktopArea" )
			{
				Rect bounds;
				if ( ScreenTools.TryParseRect( arg[ 1 ], out bounds ) )
					UserSettings.Instance.VisibleDesktopArea = bounds;
			}
			else if ( switchType == "parent" )
			{
				//  Launched by lanrotorAgent (for lanrotorStudio or Watcher).  Make sure it is terminated when we are done.
				RuntimeSettings.Instance.ParentProcessId = arg[ 1 ].ToInteger( 0 );
			}
			else if ( switchType == "key" )
			{
				//  Key passed in by vsmAgent is derrived from parent process ID (+ some other stuff).
				//  It can't be changed without changing lanrotorAgent, who uses it to filter nested vsmPanels when sending new settings
				// or responding to queries.
				RuntimeSettings.Instance.NestedDeviceGuid = new Guid( arg[ 1 ] );
			}
			else if ( switchType == "opacity" )
			{
				//  Transparency of the Watcher "Go Dark" mode.
				var percent = int.Parse( arg[ 1 ] );
				// A value of 50 becomes an opacity of 0.5.
				RuntimeSettings.Instance.Opacity = percent / 100.0;
			}
			else if ( switchType == "session" )
			{
				int session;
				if ( int.TryParse( arg[ 1 ], out session ) )
					RuntimeSettings.Instance.SessionNumber = session;
			}
		}

		bool LoadTouchModeConfig()
		{
			var path = Path.Combine( AppContext.BaseDirectory, "vsmPanel.TouchMode.xml" );
			if ( File.Exists( path ) )
			{
				try
				{
					using ( StreamReader sr = new StreamReader( path ) )
					{
						var xml = System.Xml.Linq.XElement.Load( sr );
						_touchModeConfig = TouchModeConfig.Load( xml );
						return true;
					}
				}
				catch ( Exception x )
				{
					Log.Write( "Error reading touchmode config file: {0}", x.Message );
				}
			}
			return false;
		}

		bool InitializeNested()
		{
			// Requires RunMode.Nested. Returns false when another nested instance already holds
			// this panel number; in that case the existing window is brought to the front instead.
			Contract.IsTrue<InvalidOperationException>( RuntimeSettings.Instance.RunMode == RunMode.Nested, () => new InvalidOperationException( "RunMode is not Nested" ) );

			//
			//  Verify that an instance with the same main panel number is not already runnning.
			//
			bool notRunnning;
			var panelNumber = UserSettings.Instance.MainPanelNumber;
			// Passing initiallyOwned true together with the out flag claims one mutex per panel
			// number. The flag is false when another instance already holds it.
			_nestedMutex = new Mutex( true, "Global\\vsmPanel::Nested" + (panelNumber).ToString(), out notRunnning );
			if ( ! notRunnning )
			{
				ActivateMatchingInstance( panelNumber );
				return false;
			}
			//
			//  Load nested mode settings.  Don't allow the app to be disconnected from the server.
			//
			NestedSettings.Load();
			UserSettings.Instance.MainWindowPosition = PresentationUtility.MoveRect( UserSettings.Instance.MainWindowPosition, NestedSettings.Instance.GetMainWindowLocation( panelNumber ) );
			RuntimeSettings.Instance.SingleServerMode = true;
			// The nested overrides below mark the user settings as volatile, and the host list is
			// reduced to localhost alone.
			UserSettings.IsVolatile = true;
			UserSettings.Instance.IsFrameless = true;
			UserSettings.Instance.IsFullScreen = false;
			UserSettings.Instance.IsPanelIdReadOnly = true;
			UserSettings.Instance.Host = "localhost";
			UserSettings.Instance.Host2 = null;
			UserSettings.Instance.Host3 = null;
			UserSettings.Instance.Host4 = null;
			UserSettings.Instance.Host5 = null;
			UserSettings.Instance.Host6 = null;

			//
			//  Terminate if our parent process exits
			//
			EventHandler tick = ( _, __ ) =>
			{
				var parent = RuntimeSettings.Instance.ParentProcess;
				// A missing or exited parent shuts the app down. The timer checks this once a
				// second at Background priority.
				if ( parent == null || parent.WaitForExit( 0 ) )
					Shutdown();
			};
			_nestedTimer = new DispatcherTimer( TimeSpan.FromSeconds( 1 ), DispatcherPriority.Background, tick, Dispatcher );
			return true;
		}

		void RunHidden()
		{
			Contract.IsTrue<InvalidOperationException>( RuntimeSettings.Instance.RunMode == RunMode.Hidden, () => new InvalidOperationException( "RunMode is not Hidden" ) );

			//
			// No longer used for vsmStudio.
			// This is still used for special situations that dont use vsmStudio like 
			// other specialized apps that have vsmPanels injected further upstream in their process chain
			//
			// the "InstanceLock" mutex is no longer acquired/released by vsmStudio
			//
			System.Diagnostics.Process parentProc = RuntimeSettings.Instance.ParentProcess;
			if ( parentProc != null )
			{
				//
				//  Wait for vsmStudio to release the mutex before terminating.
				//
				bool result;
				// Holds the mutex for the whole lifetime of the parent process. When another
				// process already holds it, the method returns at once.
				using ( var mutex = new Mutex( true, "Global\\vsmPanel::InstanceLock", out result ) )
				{
					if ( result )
					{
						do
						{
							// continue infinite loop till vsmStudio is closed
						}
						while ( !parentProc.WaitForExit( 1000 /*ms*/ ) );
					}
				}
			}
		}

		void ActivateMatchingInstance( int panelNumber )
		{
			var tries = 5;
			IntPtr hwndMatch = IntPtr.Zero;
			var title = Presentation.MainWindow.GetWindowTitleForPanelNumber( panelNumber );
			// Looks for the window up to 5 times, 100 ms apart, so about half a second in all,
			// because the other instance may not have created its window yet.
			while ( tries > 0 && hwndMatch == IntPtr.Zero )
			{
				hwndMatch = PInvoke.FindWindow( null, title );
				if ( hwndMatch == IntPtr.Zero )
				{
					--tries;
					Thread.Sleep( 100 );
				}
			}

			if ( hwndMatch != IntPtr.Zero )
			{
				PInvoke.SetForegroundWindow( hwndMatch );
				// SW_RESTORE brings the window back from a minimized state after it is moved to
				// the front.
				PInvoke.ShowWindow( hwndMatch, EShowWindowStyle.SW_RESTORE );
			}
		}
		#endregion
		#endregion
	}
}
