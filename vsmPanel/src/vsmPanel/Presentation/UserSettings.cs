/*
 * Holds the application's settings as one shared, observable instance and saves it to and loads it
 * from a per-user and a machine-wide XML config file. Load picks the source in a fixed order: a
 * per-user registry value, then a machine-wide registry value, and otherwise the config files,
 * where the user file wins over the global one. Each registry source is migrated by writing it out
 * as a config file and deleting the registry value. Save writes the static Instance, not the
 * object it is called on, so callers replace Instance through Load or Overwrite before saving. The
 * static flag s_hasGlobalConfig records which source won and decides whether Save also writes the
 * global file.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Drawing;
using vsmPanel.Lib.Extensions;
using vsmPanel.Services;

namespace vsmPanel.Presentation
{
    public partial class UserSettings : ObservableObject
    {
        /// <summary>
        /// Selects which config file a call acts on: User maps to a path under LocalApplicationData
        /// and Global to one under CommonApplicationData, both built in the static constructor.
        /// </summary>
        public enum Type
        {
            User,
            Global,
        }

        private const string SettingsDirectory = @"Telvatra\vsmPanel";
        private const string SettingsFileName = "vsmPanel.config";
        /// <summary>
        /// Name of the older config file that MoveLegacyXmlGlobalSettings looks for in the
        /// application base directory and moves into the global config directory.
        /// </summary>
        private const string LegacySettingsFileName = "vsmPanel.settings.xml";

        private static readonly string UserConfigDirectory;
        private static readonly string UserConfigPath;
        private static readonly string GlobalConfigDirectory;
        private static readonly string GlobalConfigPath;

        /// <summary>
        /// True when the loaded settings came from a global source; Save then writes the global
        /// file before the user file, and ReadLegacyFormat skips the window position while it is
        /// set.
        /// </summary>
        private static bool s_hasGlobalConfig;

        /// <summary>
        /// Each [ObservableProperty] field gets a generated public property that raises change
        /// notifications; XmlSerializer saves and restores settings through those public
        /// properties.
        /// </summary>
        [ObservableProperty]
        private bool _isFitToPanelEnabled;

        [ObservableProperty]
        private bool _isFitToWindowEnabled;

        [ObservableProperty]
        private bool _isFrameless;

        [ObservableProperty]
        private bool _isFullScreen;

        [ObservableProperty]
        private ColorArgb? _schedulerLeaveUnchangedMark;

        [ObservableProperty]
        private ColorArgb? _schedulerMuteMark;

        [ObservableProperty]
        private bool _viewShowLabels;

        /// <summary>
        /// Save derives ViewShowLabels from this value before writing, so any nonzero index is
        /// stored with labels shown.
        /// </summary>
        [ObservableProperty]
        private int _viewLabelIndex;

        [ObservableProperty]
        private bool _isScreenRotated;

        [ObservableProperty]
        private bool _isPanelIdReadOnly;

        [ObservableProperty]
        private bool _isAbstractBackgroundEnabled;

        [ObservableProperty]
        private string _audioPlayerPath;

        [ObservableProperty]
        private bool _deleteHistoricalAlarmReports;
        
        /// <summary>
        /// Not generated, because MainPanelNumber needs its own XML element name.
        /// </summary>
        private int _mainPanelNumber;

        [ObservableProperty]
        private Rect _mainWindowPosition = new(100, 100, 600, 400);

        [ObservableProperty]
        private string _host = string.Empty;

        [ObservableProperty]
        private string _host2 = string.Empty;

        [ObservableProperty]
        private string _host3 = string.Empty;

        [ObservableProperty]
        private string _host4 = string.Empty;

        [ObservableProperty]
        private string _host5 = string.Empty;

        [ObservableProperty]
        private string _host6 = string.Empty;

        [ObservableProperty]
        private ColorArgb _panelColor = ColorArgb.FromRgb(96, 112, 128);

        [ObservableProperty]
        private SerializableDictionary<int, int> _schedulerZoomStep = new();

        [ObservableProperty]
        private SerializableDictionary<ulong, int> _calendarZoomStep = new();

        private TimeSpan _schedulerMinimumGap = TimeSpan.FromMinutes(1);

        private TimeSpan _schedulerPastRange = TimeSpan.FromHours(8);

        private TimeSpan _schedulerFutureRange = TimeSpan.FromHours(24);

        [ObservableProperty]
        private SerializableDictionary<ulong, ulong[]> _channelOrder = new();

        [ObservableProperty]
        private bool _viewSpecialLabelColor = true;

        [ObservableProperty]
        private bool _isFullScreenToolbarEnabled = true;

        [ObservableProperty]
        private bool _isBackgroundImageEnabled = true;

        [ObservableProperty]
        private SerializableDictionary<ulong, string> _alarmsBoxTopHeight = new();

        [ObservableProperty]
        private SerializableDictionary<ulong, List<double>> _alarmsBoxColumnWidths = new();

        [ObservableProperty]
        private string _dateFormat = "yyyy-MM-dd";

        [ObservableProperty]
        private string _timeFormat = "HH:mm:ss";

        [ObservableProperty]
        private string _peripheralsPortName = string.Empty;

        [ObservableProperty]
        private bool _isFullScreenMouseCursorVisible = true;

        /// <summary>
        /// Its default comes from the work area size at the moment the instance is built, with the
        /// origin fixed at 0,0.
        /// </summary>
        [ObservableProperty]
        private Rect _visibleDesktopArea = new(0, 0, SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);

        [ObservableProperty]
        private int _schedulerZoomedMinutes = 3;

        [ObservableProperty]
        private SerializableDictionary<ulong, string> _pseudoDeviceViewUnselectedLabels = new();

        [ObservableProperty]
        private SerializableDictionary<ulong, bool> _automationListSearchBoxVisibility = new();

        /// <summary>
        /// Not generated, so that AutomationListTopHeight can carry its own XML element name.
        /// </summary>
        private SerializableDictionary<ulong, string> _automationListTopHeight = new();

        [ObservableProperty]
        private SerializableDictionary<ulong, string> _listSortings = new();

        [ObservableProperty]
        private SerializableDictionary<ulong, string> _listColumnStatus = new();

        [ObservableProperty]
        private SerializableDictionary<ulong, double> _gridSplitterPosition = new();

        [ObservableProperty]
        private SerializableDictionary<ulong, string> _filterExpressions = new();

        [ObservableProperty]
        private string _discoveryLocation = string.Empty;

        [ObservableProperty]
        private string _discoveryComment = string.Empty;

        /// <summary>
        /// The paths are set before Instance is created, so Instance always exists with default
        /// values even when Load is never called or finds nothing.
        /// </summary>
        static UserSettings()
        {
            UserConfigDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingsDirectory);
            UserConfigPath = Path.Combine(UserConfigDirectory, SettingsFileName);

            GlobalConfigDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SettingsDirectory);
            GlobalConfigPath = Path.Combine(GlobalConfigDirectory, SettingsFileName);

            Instance = new();
        }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "We are not an internationalized app.")]
        public static UserSettings Instance { get; private set; }

        /// <summary>
        /// When true, Save(Type) returns without writing, so changes made in this session stay in
        /// memory only.
        /// </summary>
        public static bool IsVolatile { get; set; }

        /// <summary>
        /// The three string properties are what XmlSerializer stores for the scheduler TimeSpans,
        /// whose own properties carry XmlIgnore; the conversion in both directions goes through
        /// Utility.
        /// </summary>
        public string SchedulerMinimumGapString
        {
            get => Utility.ConvertToString(SchedulerMinimumGap);
            set => SchedulerMinimumGap = Utility.ConvertFromString<TimeSpan>(value);
        }

        public string SchedulerPastRangeString
        {
            get => Utility.ConvertToString(SchedulerPastRange);
            set => SchedulerPastRange = Utility.ConvertFromString<TimeSpan>(value);
        }

        public string SchedulerFutureRangeString
        {
            get => Utility.ConvertToString(SchedulerFutureRange);
            set => SchedulerFutureRange = Utility.ConvertFromString<TimeSpan>(value);
        }

        /// <summary>
        /// Excluded from XML; the value is saved through SchedulerMinimumGapString instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan SchedulerMinimumGap
        {
            get => _schedulerMinimumGap;
            set => SetProperty(ref _schedulerMinimumGap, value);
        }

        [XmlIgnore]
        public TimeSpan SchedulerPastRange
        {
            get => _schedulerPastRange;
            set => SetProperty(ref _schedulerPastRange, value);
        }

        [XmlIgnore]
        public TimeSpan SchedulerFutureRange
        {
            get => _schedulerFutureRange;
            set => SetProperty(ref _schedulerFutureRange, value);
        }

        [XmlElement("SchedulingAutomationListTopHeight")]
        public SerializableDictionary<ulong, string> AutomationListTopHeight
        {
            get => _automationListTopHeight;
            set => SetProperty(ref _automationListTopHeight, value);
        }

        /// <summary>
        /// Joins the two formats with one space, so the defaults give "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [XmlIgnore]
        public string DateTimeFormat => DateFormat + " " + TimeFormat;

        /// <summary>
        /// Yields the six host slots in order from Host to Host6, skipping any for which IsVisible
        /// returns false, so the sequence may be empty or hold gaps; nothing is cached and each
        /// enumeration reads the current values.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> Hosts
        {
            get
            {
                if (Host.IsVisible())
                {
                    yield return Host;
                }

                if (Host2.IsVisible())
                {
                    yield return Host2;
                }

                if (Host3.IsVisible())
                {
                    yield return Host3;
                }

                if (Host4.IsVisible())
                {
                    yield return Host4;
                }

                if (Host5.IsVisible())
                {
                    yield return Host5;
                }

                if (Host6.IsVisible())
                {
                    yield return Host6;
                }
            }
        }

        /// <summary>
        /// Stored under the element name MainS101Identifier, so existing config files keep loading
        /// into this property.
        /// </summary>
        [XmlElement("MainS101Identifier")]
        public int MainPanelNumber
        {
            get => _mainPanelNumber;
            set => SetProperty(ref _mainPanelNumber, value);
        }

        /// <summary>
        /// Returns false when there is no file to delete; the in-memory settings and Instance stay
        /// unchanged either way.
        /// </summary>
        public bool DeleteSettings(Type type)
        {
            var path = GetSettingsFilePath(type);
            if (!File.Exists(path))
            {
                return false;
            }

            File.Delete(path);

            return true;
        }

        public static void Save(Type type)
        {
            if (IsVolatile)
            {
                return;
            }

            // Keeps ViewShowLabels in step with ViewLabelIndex: an index of 0 saves false and 2
            // saves true.
            Instance.ViewShowLabels = Instance.ViewLabelIndex != 0;
            Instance.Write(type);
        }

        /// <summary>
        /// The global file is written first and the user file last, so both files receive the same
        /// current Instance.
        /// </summary>
        public static void Save()
        {
            if (s_hasGlobalConfig)
            {
                Save(Type.Global);
            }

            Save(Type.User);
        }

        /// <summary>
        /// Returns true when the settings in effect came from a global source; the result is false
        /// when nothing was found, because s_hasGlobalConfig then keeps its earlier value, which is
        /// false at startup.
        /// </summary>
        public static bool Load()
        {
            var startupDirectory = AppContext.BaseDirectory;
            if (startupDirectory == null)
            {
                return false;
            }

            // The registry sources are tried before any file, and a successful migration returns
            // here without looking at the config files at all.
            if (TryLoadUserLegacySettings(out var settings))
            {
                Instance = settings;
                s_hasGlobalConfig = false;
            }
            else if (TryLoadGlobalLegacySettings(out settings))
            {
                Instance = settings;
                s_hasGlobalConfig = true;
            }
            else
            {
                // Moving the old file first lets the global config check below pick it up in the
                // same call.
                MoveLegacyXmlGlobalSettings(startupDirectory);

                if (File.Exists(GlobalConfigPath) && TryLoadSettings(GlobalConfigPath, out settings))
                {
                    Instance = settings;
                    s_hasGlobalConfig = true;
                }

                // Checked after the global file so that, when both load, the user settings replace
                // the global ones and s_hasGlobalConfig ends false.
                if (File.Exists(UserConfigPath) && TryLoadSettings(UserConfigPath, out settings))
                {
                    Instance = settings;
                    s_hasGlobalConfig = false;
                }
            }

            return s_hasGlobalConfig;
        }

        /// <summary>
        /// Makes a deep copy by writing Instance to XML and reading it back, so only what
        /// XmlSerializer stores is carried over, including the TimeSpans through their string
        /// proxies.
        /// </summary>
        public static UserSettings Clone()
        {
            return Services.XmlSerializer.FromXml<UserSettings>(Services.XmlSerializer.ToXml(Instance));
        }

        /// <summary>
        /// Replaces the shared instance without writing anything; a later Save persists it.
        /// </summary>
        public static void Overwrite(UserSettings settings)
        {
            Instance = settings;
        }

        /// <summary>
        /// Makes sure the target directory exists, then overwrites the whole file.
        /// </summary>
        private void Write(Type type)
        {
            if (type == Type.User)
            {
                if (!Directory.Exists(UserConfigDirectory))
                {
                    Directory.CreateDirectory(UserConfigDirectory);
                }
            }
            else if (type == Type.Global)
            {
                if (!Directory.Exists(GlobalConfigDirectory))
                {
                    Directory.CreateDirectory(GlobalConfigDirectory);
                }
            }

            var path = GetSettingsFilePath(type);
            // Serializes the static Instance rather than this object, which is why the migration
            // methods set Instance before they call Write.
            var xml = Services.XmlSerializer.ToXml(Instance);

            File.WriteAllText(path, xml);
        }

        /// <summary>
        /// Reads the older XML layout field by field; a missing required element fails on .Value,
        /// and TryLoadSettings then logs the error and returns false.
        /// </summary>
        private void ReadLegacyFormat(XmlReader reader)
        {
            var settings = XElement.Load(reader);

            // Turns an empty element into null, so hosts read from the older format become null
            // rather than empty strings.
            static string GetElementValue(string str)
            {
                return string.IsNullOrEmpty(str) ? null : str;
            }

            if (settings.Name != "Settings")
            {
                throw new ArgumentException("Bad xml.");
            }

            Host = GetElementValue(settings.Element("Host").Value);
            Host2 = GetElementValue(settings.Element("Host2").Value);
            Host3 = GetElementValue(settings.Element("Host3").Value);
            Host4 = GetElementValue(settings.Element("Host4").Value);
            Host5 = GetElementValue(settings.Element("Host5").Value);
            Host6 = GetElementValue(settings.Element("Host6").Value);

            MainPanelNumber = XmlConvert.ToInt32(settings.Element("PanelNumber").Value);

            // Because this reads s_hasGlobalConfig while Load is still running, a user file read
            // after a global one has loaded leaves its window position unused.
            if (!s_hasGlobalConfig)
            {
                var windowSettings = settings.Element("MainWindowPosition");
                try
                {
                    var height = windowSettings.Element("Height");
                    var width = windowSettings.Element("Width");
                    var x = windowSettings.Element("X");
                    var y = windowSettings.Element("Y");

                    // If any of the four coordinates is missing, the existing position, 100,100
                    // 600x400 by default, is kept; the number passed to ToInteger is the value
                    // used for that coordinate.
                    if (height != null && width != null && x != null && y != null)
                    {
                        MainWindowPosition = new(x.Value.ToInteger(100), y.Value.ToInteger(100), width.Value.ToInteger(600), height.Value.ToInteger(400));
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading the coordinates falls back to the same default
                    // rectangle as the field initializer.
                    MainWindowPosition = new(100, 100, 600, 400);
                }
            }

            IsFullScreen = XmlConvert.ToBoolean(settings.Element("IsFullScreen").Value);
            IsFrameless = XmlConvert.ToBoolean(settings.Element("IsFrameless").Value);

            PanelColor = ColorArgb.Parse(settings.Element("PanelColor").Value);

            IsBackgroundImageEnabled = XmlConvert.ToBoolean(settings.Element("IsBackgroundImageEnabled").Value);
            IsAbstractBackgroundEnabled = XmlConvert.ToBoolean(settings.Element("IsAbstractBackgroundEnabled").Value);

            // IsFitToPanelEnabled and IsPanelIdReadOnly are optional here and keep their defaults
            // when absent, unlike the other elements.
            var tmpElement = settings.Element("IsFitToPanelEnabled");
            if (tmpElement != null)
            {
                IsFitToPanelEnabled = XmlConvert.ToBoolean(tmpElement.Value);
            }

            tmpElement = settings.Element("SchedulerLeaveUnchangedMark");
            // A mark whose text IsVisible rejects is stored as null rather than parsed.
            SchedulerLeaveUnchangedMark = tmpElement.Value.IsVisible() ? ColorArgb.Parse(tmpElement.Value) : null;

            tmpElement = settings.Element("SchedulerMuteMark");
            SchedulerMuteMark = tmpElement.Value.IsVisible() ? ColorArgb.Parse(tmpElement.Value) : null;

            IsFullScreenToolbarEnabled = XmlConvert.ToBoolean(settings.Element("IsFullScreenToolbarEnabled").Value);

            DateFormat = settings.Element("DateFormat").Value;
            TimeFormat = settings.Element("TimeFormat").Value;

            PeripheralsPortName = settings.Element("PeripheralsPortName").Value;

            IsFullScreenMouseCursorVisible = XmlConvert.ToBoolean(settings.Element("IsFullScreenMouseCursorVisible").Value);

            // XmlConvert reads TimeSpans as XML duration strings, for example PT1M for one minute.
            SchedulerMinimumGap = XmlConvert.ToTimeSpan(settings.Element("SchedulerMinimumGap").Value);
            SchedulerPastRange = XmlConvert.ToTimeSpan(settings.Element("SchedulerPastRange").Value);
            SchedulerFutureRange = XmlConvert.ToTimeSpan(settings.Element("SchedulerFutureRange").Value);

            SchedulerZoomedMinutes = XmlConvert.ToInt32(settings.Element("SchedulerZoomedMinutes").Value);

            DeleteHistoricalAlarmReports = XmlConvert.ToBoolean(settings.Element("DeleteHistoricalAlarmReports").Value);

            tmpElement = settings.Element("IsPanelIdReadOnly");
            if (tmpElement != null)
            {
                IsPanelIdReadOnly = XmlConvert.ToBoolean(tmpElement.Value);
            }
        }

        /// <summary>
        /// Maps the type to the path built in the static constructor; any value other than User or
        /// Global throws.
        /// </summary>
        private static string GetSettingsFilePath(Type type)
        {
            return type switch
            {
                Type.User => UserConfigPath,
                Type.Global => GlobalConfigPath,
                _ => throw new ArgumentException($"Unknown configuration type: {nameof(type)}")
            };
        }

        /// <summary>
        /// Migrates settings from the current user's registry value into the user config file;
        /// false means the value could not be loaded.
        /// </summary>
        private static bool TryLoadUserLegacySettings(out UserSettings settings)
        {
            const string registryPath = @"HKEY_CURRENT_USER\Software\VirtualStudioManager\vsmPanel";
            const string valueName = "Settings.3";

            if (!RegistrySerializer.TryLoad(registryPath, valueName, out settings))
            {
                return false;
            }

            // OpenSubKey returns null when the key is absent, which the null-conditional delete
            // below allows for.
            using var registry = Registry.CurrentUser.OpenSubKey(@"Software\VirtualStudioManager\vsmPanel", true);

            // migrate to new config format
            Instance = settings;
            // Instance is set first because Write serializes Instance, not the object it is called
            // on.
            settings.Write(Type.User);
            // Deleting the value after the file is written stops the migration from running again
            // on the next Load.
            registry?.DeleteValue(valueName);

            return true;
        }

        /// <summary>
        /// Same migration as the user case but from the machine-wide registry value into the global
        /// config file.
        /// </summary>
        private static bool TryLoadGlobalLegacySettings(out UserSettings settings)
        {
            const string registryPath = @"HKEY_LOCAL_MACHINE\Software\VirtualStudioManager\vsmPanel";
            const string valueName = "Settings.user.3";

            if (!RegistrySerializer.TryLoad(registryPath, valueName, out settings))
            {
                return false;
            }

            RegistryKey writableKey = null;
            try
            {
                // Opening this key for writing can throw SecurityException without enough rights;
                // the key is then null and the registry value stays, so this migration runs again
                // on every Load.
                writableKey = Registry.LocalMachine.OpenSubKey(@"Software\VirtualStudioManager\vsmPanel", true);
            }
            catch (System.Security.SecurityException)
            {
            }

            using var registry = writableKey;

            // migrate to new config format
            Instance = settings;
            settings.Write(Type.Global);
            registry?.DeleteValue(valueName);

            return true;
        }

        /// <summary>
        /// Tries the current XML format first and falls back to the older layout; on false the out
        /// value is not meant to be used.
        /// </summary>
        private static bool TryLoadSettings(string path, out UserSettings settings)
        {
            settings = null;
            try
            {
                var xml = File.ReadAllText(path);
                settings = Services.XmlSerializer.FromXml<UserSettings>(xml);
                // A null result from the serializer is thrown so that it falls through to the
                // older-format attempt.
                if (settings == null)
                {
                    throw new Exception("Empty settings.");
                }

                return true;
            }
            catch (Exception)
            {
                // Migration File
                try
                {
                    // A fresh default instance is filled, so any field the older format does not
                    // set keeps its default.
                    settings = new UserSettings();
                    using var textReader = File.OpenText(path);
                    using var xmlReader = XmlReader.Create(textReader);
                    settings.ReadLegacyFormat(xmlReader);

                    return true;
                }
                catch (Exception ex)
                {
                    // Both formats failed; the error is logged and Load moves on as if the file
                    // were not there.
                    Log.Write("Error reading settings: {0}", ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Moves the settings file from the application base directory into the global config
        /// directory and removes the original.
        /// </summary>
        private static void MoveLegacyXmlGlobalSettings(string startupDirectory)
        {
            var legacyPath = Path.Combine(startupDirectory, LegacySettingsFileName);
            if (File.Exists(legacyPath))
            {
                try
                {
                    if (!Directory.Exists(GlobalConfigDirectory))
                    {
                        Directory.CreateDirectory(GlobalConfigDirectory);
                    }

                    // An existing global config is never overwritten; the old file is then simply
                    // deleted without being read.
                    if (!File.Exists(GlobalConfigPath))
                    {
                        File.Move(legacyPath, GlobalConfigPath);
                    }

                    // After a successful move the old path no longer exists, and File.Delete does
                    // not throw for a missing file, so this line matters only when the move was
                    // skipped.
                    File.Delete(legacyPath);
                }
                catch (Exception ex)
                {
                    // Any failure is logged rather than thrown, so Load carries on with whatever
                    // files are already in place.
                    Log.Write($"Failed to move legacy config: {ex.Message}");
                }
            }
        }
    }
}
