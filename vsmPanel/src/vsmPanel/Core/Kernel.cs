using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using vsmPanel.Base;
using vsmPanel.Data;
using vsmPanel.Discovery;
using vsmPanel.Dom;
using vsmPanel.Lib;
using vsmPanel.Presentation;
using vsmPanel.PresentationBinding;
using vsmPanel.Remote;
using vsmPanel.Remote.Messages;
using vsmPanel.Serialization;
using vsmPanel.Services;
using vsmPanel.Transport;

namespace vsmPanel.Core
{
	/// <summary>
	/// Runs the program: owns the connection, the panels and the data read from the servers, and
	/// turns the transport's callbacks (which arrive on socket threads) into updates and events on
	/// the UI thread.
	/// </summary>
	public sealed partial class Kernel : IKernel
	{
		#region Nested Types

		public enum ConfigurationState
		{
			Unloaded,
			Loaded
		}

		public sealed class RemoteConfigurationStateChangedArgs : EventArgs
		{
			public RemoteConfigurationStateChangedArgs( ConfigurationState state )
			{
				State = state;
			}

			public ConfigurationState State { get; }
		}

		public sealed class NewRemoteConnectionMessageArgs : EventArgs
		{
			public NewRemoteConnectionMessageArgs( int s101Identifier, string message )
			{
				S101Identifier = s101Identifier;
				Message = message;
			}

			public int S101Identifier { get; }
			public string Message { get; }
		}

		/// <summary>
		/// A resource asked for with <see cref="EnquireResource"/> whose data has not arrived yet.
		/// </summary>
		sealed class ResourceRequest
		{
			public ResourceRequest( DateTime timestamp )
			{
				Timestamp = timestamp;
			}

			public DateTime Timestamp { get; }
			public List<IResourceSink> Sinks { get; } = new List<IResourceSink>();
		}

		/// <summary>
		/// What the discovery hosts announce of this panel, and what a discovery client may set.
		/// </summary>
		sealed class DiscoveryDataExchange : IDataExchange
		{
			readonly Kernel _kernel;

			public DiscoveryDataExchange( Kernel kernel )
			{
				_kernel = kernel;
			}

			public string Moniker => Presentation.MainWindow.GetWindowTitleForPanelNumber( UserSettings.Instance.MainPanelNumber );
			public byte SoftwareId => (byte)( FirmwareClass & 0xFF );
			public ushort SoftwareVersion => FirmwareVersion;
			public string Location => _kernel._touchModeConfig?.Location ?? UserSettings.Instance.DiscoveryLocation;
			public string Comment => _kernel._touchModeConfig?.Comment ?? UserSettings.Instance.DiscoveryComment;

			public IEnumerable<CategorizedFieldInfos> EnquireFields() => null;

			public IEnumerable<FieldTypeInfo> EnquireTypes() => null;

			public void NotifyFields( IEnumerable<FieldInfo> fields )
			{
				foreach ( var field in fields )
				{
					if ( field.Id == FieldId.Location )
						UserSettings.Instance.DiscoveryLocation = field.Value as string;
					else if ( field.Id == FieldId.Comment )
						UserSettings.Instance.DiscoveryComment = field.Value as string;
				}
			}

			/// <summary>
			/// Drops what the servers sent and connects anew, as a hardware panel does on reset.
			/// </summary>
			public void ResetDevice()
			{
				_kernel._dispatcher.InvokeAsync( () =>
				{
					_kernel.Panels.Reset();
					var session = _kernel.Connector.GuidSession;
					if ( session != null )
						_kernel.Connector.Connect( UserSettings.Instance.Hosts, session, RuntimeSettings.Instance.SingleServerMode );
				} );
			}
		}

		#endregion

		#region Constants

		/// <summary>
		/// The S101 device class of the panel, which is also the class of the firmware the servers
		/// offer it.
		/// </summary>
		const ushort FirmwareClass = 1416;

		const string RegistryKeyPath = @"Software\VirtualStudioManager\vsmPanel";
		const string DeviceGuidValueName = "DeviceGuid";

		#endregion

		#region Private Members

		readonly Dispatcher _dispatcher;
		readonly TouchModeConfig _touchModeConfig;
		readonly ExpressRouter _expressRouter;
		readonly PeripheralsDriver _peripheralsDriver;
		readonly object _panelsSync = new object();
		readonly Dictionary<int, ResourceRequest> _resourceRequests = new Dictionary<int, ResourceRequest>();
		readonly Dictionary<int, ImageSource> _imageCache = new Dictionary<int, ImageSource>();
		readonly HashSet<PermissonType> _permittedOperations = new HashSet<PermissonType>();

		#endregion

		#region Constructors

		Kernel( int mainPanelNumber, TouchModeConfig touchModeConfig, Dispatcher dispatcher )
		{
			_dispatcher = dispatcher;
			_touchModeConfig = touchModeConfig;

			Tools.Try( () => FileCache.Initialize() );

			SecurityManager = new SecurityManager();
			ProxyFactory = new ProxyFactory( this, new VisualInterface() );
			Panels = new PanelHolder( this );

			Signals = new SignalHolder();
			Views = new ViewHolder( Signals );
			Reports = new ReportingHolder( UserSettings.Instance.DeleteHistoricalAlarmReports );
			Alarms = new AlarmHolder( Reports );
			Gadgets = new GadgetHolder();
			Labels = new LabelCategoryHolder();
			Pools = new LayerInfoPoolHandleHolder();
			Schedule = new Schedule();
			Timers = new TimerHolder();
			_expressRouter = new ExpressRouter( Signals, Views, Alarms, Reports, Gadgets, new StorageHolder(), Pools, Schedule, Timers, Labels, new NotificationHolder() );

			PpmDataDispatcher = new PpmDataDispatcher();
			ImageDataDispatcher = new ImageDataDispatcher();

			Panels.CreatePanel( mainPanelNumber );

			Connector = new Connector( this, FirmwareClass, FirmwareVersion, RuntimeSettings.Instance.LogXml );

			var portName = touchModeConfig?.PeripheralsPortName ?? UserSettings.Instance.PeripheralsPortName;
			if ( !string.IsNullOrWhiteSpace( portName ) )
			{
				try
				{
					_peripheralsDriver = new PeripheralsDriver( portName );
					_peripheralsDriver.MessageReceived += PeripheralsDriver_MessageReceived;
					_peripheralsDriver.StateChanged += PeripheralsDriver_StateChanged;
				}
				catch ( Exception x )
				{
					Log.Write( "Peripherals port {0} could not be opened: {1}", portName, x.Message );
				}
			}

			if ( RuntimeSettings.Instance.IsDiscoverable )
				DiscoverableHost.Create( new DiscoveryDataExchange( this ), ( _, e ) => Log.Write( "Discovery error: {0}", e.Exception?.Message ), null, null );
		}

		#endregion

		#region Static Members

		public static Kernel Instance { get; private set; }

		/// <summary>
		/// Identifies this device to the servers; loaded or made by <see cref="LoadSettings"/>.
		/// </summary>
		public static Guid DeviceGuid { get; private set; }

		/// <summary>
		/// The program's version as the firmware version the servers compare their offers with:
		/// major version in the high byte, minor in the low byte.
		/// </summary>
		static ushort FirmwareVersion
		{
			get
			{
				var version = CompileTimeSettings.AssemblyVersion;
				return (ushort)( ( ( version.Major & 0xFF ) << 8 ) | ( version.Minor & 0xFF ) );
			}
		}

		/// <summary>
		/// Loads the user and machine-wide settings, applies the overrides file beside the program and
		/// loads the device GUID. Returns false when no device GUID could be loaded or stored.
		/// </summary>
		public static bool LoadSettings( out bool machineWideSettings )
		{
			machineWideSettings = UserSettings.Load();

			var overridesPath = Path.Combine( AppContext.BaseDirectory, UserSettingsContract.DefaultImportFilename );
			if ( File.Exists( overridesPath ) )
			{
				try
				{
					UserSettingsContract.Deserialize( overridesPath ).ApplyTo( UserSettings.Instance );
				}
				catch ( Exception x )
				{
					Log.Write( "Error reading settings overrides file: {0}", x.Message );
				}
			}

			DeviceGuid = LoadDeviceGuid();
			return DeviceGuid != Guid.Empty;
		}

		/// <summary>
		/// Reads the device GUID from the machine's registry, else from the user's. A device without
		/// one gets a new GUID, stored machine-wide where the rights allow, else for the user.
		/// Returns Guid.Empty when it can be stored nowhere.
		/// </summary>
		static Guid LoadDeviceGuid()
		{
			foreach ( var root in new[] { Registry.LocalMachine, Registry.CurrentUser } )
			{
				try
				{
					using ( var key = root.OpenSubKey( RegistryKeyPath ) )
					{
						if ( Guid.TryParse( key?.GetValue( DeviceGuidValueName ) as string, out var stored ) && stored != Guid.Empty )
							return stored;
					}
				}
				catch ( Exception )
				{
					// not readable: try the next place
				}
			}

			var deviceGuid = Guid.NewGuid();
			foreach ( var root in new[] { Registry.LocalMachine, Registry.CurrentUser } )
			{
				try
				{
					using ( var key = root.CreateSubKey( RegistryKeyPath ) )
					{
						key.SetValue( DeviceGuidValueName, deviceGuid.ToString( "B" ) );
						return deviceGuid;
					}
				}
				catch ( Exception )
				{
					// not writable: try the next place
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Builds the kernel with its main panel. <paramref name="dispatcher"/> is the UI dispatcher
		/// that receives everything the servers send.
		/// </summary>
		public static void Create( int mainPanelNumber, TouchModeConfig touchModeConfig, Dispatcher dispatcher )
		{
			Instance = new Kernel( mainPanelNumber, touchModeConfig, dispatcher );
		}

		/// <summary>
		/// Lets the views store their state, closes the connection, frees what the kernel holds and
		/// saves the user settings.
		/// </summary>
		public static void Release()
		{
			var kernel = Instance;
			if ( kernel == null )
				return;

			kernel.Releasing?.Invoke( kernel, EventArgs.Empty );

			kernel.Connector.Shutdown();
			kernel.ImageDataDispatcher.Dispose();
			( (IDisposable)kernel.SecurityManager ).Dispose();
			kernel._peripheralsDriver?.Dispose();
			if ( RuntimeSettings.Instance.IsDiscoverable )
				DiscoverableHost.Release();

			Tools.Try( () => UserSettings.Save() );
			Instance = null;
		}

		#endregion

		#region Properties

		public Connector Connector { get; }
		internal ProxyFactory ProxyFactory { get; }
		public SecurityManager SecurityManager { get; }
		public PanelHolder Panels { get; }
		public SignalHolder Signals { get; }
		public ViewHolder Views { get; }
		public AlarmHolder Alarms { get; }
		public ReportingHolder Reports { get; }
		public GadgetHolder Gadgets { get; }
		public LabelCategoryHolder Labels { get; }
		public LayerInfoPoolHandleHolder Pools { get; }
		public Schedule Schedule { get; }
		public TimerHolder Timers { get; }
		public PpmDataDispatcher PpmDataDispatcher { get; }
		public ImageDataDispatcher ImageDataDispatcher { get; }

		public bool HasConnection => Connector.IsConnected;

		/// <summary>
		/// The identifier under which messages that concern no panel in particular are sent.
		/// </summary>
		byte MainS101Identifier
		{
			get
			{
				lock ( _panelsSync )
					return Panels.FirstOrDefault()?.S101Identifier ?? PanelHolder.FirstS101Identifier;
			}
		}

		#endregion

		#region Events

		public event EventHandler ConnectionEstablished;
		public event EventHandler ConnectionLost;
		public event EventHandler<RemoteConfigurationStateChangedArgs> RemoteConfigurationStateChanged;
		public event EventHandler<NewRemoteConnectionMessageArgs> NewRemoteConnectionMessage;
		public event EventHandler FirmwareAvailable;
		public event EventHandler FirmwareUpdating;
		public event EventHandler<PeripheralsDriver.StateChangedArgs> PeripheralsStateChanged;
		/// <summary>
		/// Raised first by <see cref="Release"/>, while everything still works.
		/// </summary>
		public event EventHandler Releasing;
		public event EventHandler<OperationPermittedEventArg> OperationPermitted;

		#endregion

		#region Methods Called by the UI

		/// <summary>
		/// Grants an operation after the user's credentials were validated. The firmware buttons
		/// grant the update that the server offers.
		/// </summary>
		public void OnOperationPermitted( object sender, PermissonType permission )
		{
			if ( permission == PermissonType.VsmInternal || permission == PermissonType.FirmwareUpdate )
				permission = PermissonType.Update;

			lock ( _permittedOperations )
				_permittedOperations.Add( permission );

			OperationPermitted?.Invoke( sender, new OperationPermittedEventArg( permission ) );
		}

		public void RemovePanel( PanelProxy panel )
		{
			Connector.WriteRemoveMessage( panel.S101Identifier );
			lock ( _panelsSync )
				Panels.RemovePanel( panel );
		}

		/// <summary>
		/// Gives the panel a new number and tells the servers, which then send the new panel's data.
		/// </summary>
		public void ChangePanelNumber( PanelProxy panel, int panelNumber )
		{
			lock ( _panelsSync )
				panel.ChangePanelNumber( panelNumber );

			if ( panel == Panels.FirstOrDefault() )
				UserSettings.Instance.MainPanelNumber = panelNumber;

			Connector.WriteResetMessage( panel.S101Identifier );
		}

		/// <summary>
		/// Hands the resource to <paramref name="sink"/>: from the file cache when it holds this
		/// version, else once the server has sent it.
		/// </summary>
		public void EnquireResource( int identifier, DateTime timestamp, IResourceSink sink )
		{
			Stream cached = null;
			Tools.Try( () => cached = FileCache.Get( identifier.ToString(), timestamp ) );
			if ( cached != null )
			{
				using ( cached )
					sink.ConsumeResource( identifier, cached );
				return;
			}

			bool download;
			lock ( _resourceRequests )
			{
				download = !_resourceRequests.TryGetValue( identifier, out var request ) || request.Timestamp != timestamp;
				if ( download )
				{
					var waiting = request?.Sinks;
					request = new ResourceRequest( timestamp );
					if ( waiting != null )
						request.Sinks.AddRange( waiting );
					_resourceRequests[ identifier ] = request;
				}
				if ( !request.Sinks.Contains( sink ) )
					request.Sinks.Add( sink );
			}

			if ( download )
				Connector.WriteMessage( MainS101Identifier, new Remote.Messages.Message[] { new DownloadMessage( identifier ) } );
		}

		/// <summary>
		/// Decodes an image resource once, so that all buttons showing it share one image.
		/// </summary>
		public ImageSource CacheImageResource( int resourceId, Func<ImageSource> factory )
		{
			lock ( _imageCache )
			{
				if ( !_imageCache.TryGetValue( resourceId, out var image ) )
				{
					image = factory();
					_imageCache[ resourceId ] = image;
				}
				return image;
			}
		}

		#endregion

		#region IKernel

		public bool CheckOperationPermission( PermissonType permission )
		{
			lock ( _permittedOperations )
			{
				if ( _permittedOperations.Contains( permission ) )
					return true;
			}
			return SecurityManager.CheckPermission( permission );
		}

		/// <remarks>Called on socket threads.</remarks>
		public IEnumerable<PanelIdentifier> GetPanelIdentifiers()
		{
			lock ( _panelsSync )
				return Panels.Select( panel => new PanelIdentifier( panel.S101Identifier, panel.Number ) ).ToArray();
		}

		public void HandleConnected( bool changeover )
		{
			_dispatcher.InvokeAsync( () => ConnectionEstablished?.Invoke( this, EventArgs.Empty ) );
		}

		/// <summary>
		/// A lost connection (not a changeover to another server) leaves the panels empty until a
		/// server sends them again, and drops the downloads it was carrying, so that the panels sent
		/// again ask for their resources anew.
		/// </summary>
		public void HandleDisconnected( bool changeover )
		{
			_dispatcher.InvokeAsync( () =>
			{
				if ( !changeover )
				{
					Panels.Reset( true );
					lock ( _resourceRequests )
						_resourceRequests.Clear();
				}
				ConnectionLost?.Invoke( this, EventArgs.Empty );
			} );
		}

		public void HandleConfigurationLoaded()
		{
			_dispatcher.InvokeAsync( () => RemoteConfigurationStateChanged?.Invoke( this, new RemoteConfigurationStateChangedArgs( ConfigurationState.Loaded ) ) );
		}

		/// <summary>
		/// The server's configuration is gone, and with it everything it sent.
		/// </summary>
		public void HandleConfigurationUnloaded()
		{
			_dispatcher.InvokeAsync( () =>
			{
				Panels.Reset();
				Schedule.Clear();
				RemoteConfigurationStateChanged?.Invoke( this, new RemoteConfigurationStateChangedArgs( ConfigurationState.Unloaded ) );
			} );
		}

		/// <summary>
		/// Tells the server who works at the panel it asked about.
		/// </summary>
		public void HandleDeviceInfoEnquired( int s101Identifier )
		{
			var panelNumber = GetPanelIdentifiers().FirstOrDefault( id => id.S101Identifier == s101Identifier ).PanelNumber;
			Connector.WriteUserInfoMessage( s101Identifier, new UserInfoMessage( Environment.UserName, panelNumber, Environment.UserDomainName, Environment.MachineName ) );
		}

		/// <summary>
		/// Peak meter and image streams go straight to their thread-safe dispatchers; everything
		/// else is read on the UI thread, in the order the frames arrived.
		/// </summary>
		public void DispatchExpress( int s101Identifier, ExpressNode frame )
		{
			var streams = frame.Where( node => node.Id == EExpress.eeExpress_PeakMeterStream ).ToArray();
			foreach ( var stream in streams )
				ReadPeakMeterStream( stream );

			if ( streams.Length < frame.Count )
				_dispatcher.InvokeAsync( () => _expressRouter.ReadFrame( Panels.Get( s101Identifier ), frame ) );
		}

		/// <summary>
		/// Each child of a stream is a gadget (by its Rsn) carrying its current value: a number for
		/// a peak meter, bytes for an image.
		/// </summary>
		void ReadPeakMeterStream( ExpressNode stream )
		{
			foreach ( var gadget in stream.Where( node => node.IsContainer ) )
			{
				var value = gadget[ EExpress.wdCy ];
				if ( value?.Type == EExpress.Binary )
					ImageDataDispatcher.ReadExpress( value, gadget.Rsn );
				else
					PpmDataDispatcher.ReadExpress( value, gadget.Rsn );
			}
		}

		public void DispatchPanelPicture( int s101Identifier, PanelPicture picture )
		{
			_dispatcher.InvokeAsync( () =>
			{
				var panel = Panels.Get( s101Identifier );
				if ( panel != null )
				{
					panel.Pictures[ picture.Number ] = picture;
					( panel as PanelProxy )?.OnPictureChanged( picture.Number );
				}
			} );
		}

		public void DispatchConnectionMessage( int s101Identifier, string message )
		{
			_dispatcher.InvokeAsync( () => NewRemoteConnectionMessage?.Invoke( this, new NewRemoteConnectionMessageArgs( s101Identifier, message ) ) );
		}

		/// <summary>
		/// Passes the tunnelled S101 message (after the frame's start byte and the identifier,
		/// command and flags bytes) on to the peripherals.
		/// </summary>
		public void DispatchS101Tunnel( int s101Identifier, byte[] message, int length )
		{
			_peripheralsDriver?.SendMessage( message, 4, length - 3 );
		}

		public void DispatchEncodingInfo( int s101Identifier, int encodingFlags )
		{
			TransportParameters.DefaultTxEncoding = TransportParameters.GetEncoding( encodingFlags );
		}

		/// <summary>
		/// Caches the resource the server sent and hands it to every sink waiting for it.
		/// </summary>
		public void DispatchResource( int resourceId, byte[] rawData )
		{
			ResourceRequest request;
			lock ( _resourceRequests )
			{
				if ( !_resourceRequests.Remove( resourceId, out request ) )
					return;
			}
			lock ( _imageCache )
				_imageCache.Remove( resourceId );

			Stream stream = null;
			if ( !Tools.Try( () => stream = FileCache.CacheResource( resourceId.ToString(), request.Timestamp, rawData ) ) )
				stream = new MemoryStream( rawData, false );

			using ( stream )
			{
				foreach ( var sink in request.Sinks )
				{
					stream.Position = 0;
					sink.ConsumeResource( resourceId, stream );
				}
			}
		}

		public void NotifyFirmwareBecomingAvailable()
		{
			_dispatcher.InvokeAsync( () => FirmwareAvailable?.Invoke( this, EventArgs.Empty ) );
		}

		public void HandleFirmwareErase()
		{
			Log.Write( "Firmware download started: {0} bytes", Connector.FirmwareSize );
		}

		public void HandleFirmwareUpdating()
		{
			_dispatcher.InvokeAsync( () => FirmwareUpdating?.Invoke( this, EventArgs.Empty ) );
		}

		/// <summary>
		/// The server corrects daylight saving time itself, so the panel must not.
		/// </summary>
		public void KillDstProcessing()
		{
			RuntimeSettings.Instance.FixDaylightSavingsTimeOffset = false;
		}

		#endregion

		#region Peripherals

		void PeripheralsDriver_MessageReceived( object sender, PeripheralsDriver.MessageReceivedArgs e )
		{
			Connector.WriteMessage( MainS101Identifier, new Remote.Messages.Message[] { new S101TunnelMessage( e.Message ) } );
		}

		void PeripheralsDriver_StateChanged( object sender, PeripheralsDriver.StateChangedArgs e )
		{
			_dispatcher.InvokeAsync( () => PeripheralsStateChanged?.Invoke( this, e ) );
		}

		#endregion
	}
}
