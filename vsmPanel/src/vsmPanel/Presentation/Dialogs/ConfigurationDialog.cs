/*
 * Edits a UserSettings object that is bound as the dialog's DataContext and writes it back at user
 * or machine-wide scope. On load, the button layout changes with two flags: whether machine-wide
 * settings exist and whether the user has admin privilege. Date and time pattern text is previewed
 * against one fixed sample time, and invalid patterns are flagged. Before any save, Coerce swaps
 * flagged patterns for defaults and empty mark colours for null, then SaveConfig overwrites the
 * shared settings and saves them. Settings must be assigned before the window loads, because the
 * setter and the Loaded handlers dereference it.
 */
namespace vsmPanel.Presentation.Dialogs;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Lib.Drawing;
using Lib.Extensions;
using Services;
using static Properties.Resources;

/// <summary>
/// Interaction logic for ConfigurationDialog.xaml
/// </summary>
[INotifyPropertyChanged]
public partial class ConfigurationDialog
{
    /// <summary>
    /// Captured once, so every date and time preview formats the same instant and the example
    /// labels agree with each other.
    /// </summary>
    private readonly DateTime        _sampleDateTime = DateTime.Now;
    /// <summary>
    /// Set by the TextChanged handlers and read by Coerce. They start true so a pattern the user
    /// never edits is kept as is.
    /// </summary>
    private bool                     _hasValidDatePattern = true, _hasValidTimePattern = true;
    /// <summary>
    /// OnLoaded reads both generated properties to pick the button layout. DeleteButton_Click
    /// clears HasMachineWideSettings after a successful global delete.
    /// </summary>
    [ObservableProperty]
    private bool                     _hasAdminPrivilege, _hasMachineWideSettings;
    private UserSettings             _settings;
    /// <summary>
    /// Built on the first ColorSelection access and reused afterwards.
    /// </summary>
    private ColorArgb[]              _colorSelection;
    /// <summary>
    /// True only on the All Users path; SaveConfig reads it to choose global or user scope.
    /// </summary>
    private bool                     _isMachineWideFileSave;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationDialog"/> class.
    /// </summary>
    public ConfigurationDialog()
    {
        InitializeComponent();
        Title = string.Format(ConfigurationDialogTitle, CompileTimeSettings.VersionForDisplay);
        // OnClosed runs however the dialog closes and writes the current Settings back through
        // UserSettings.Overwrite.
        Closed  += OnClosed;
        Loaded  += OnLoaded;
        KeyDown += ConfigurationDialog_KeyDown;
    }

    /// <summary>
    /// Gets or sets the configuration settings to be edited by the user.
    /// </summary>
    public UserSettings Settings
    {
        get => _settings;
        set
        {
            _settings    = value;
            // Makes the XAML bindings target the new settings object. The panel colour brush is
            // built by hand here and again after a pick in PanelColorButton_Click.
            DataContext  = value;
            panelColorButton.Background = new SolidColorBrush(Settings.PanelColor.ToColor());
            // With a null mark, index 0 is selected so the combo shows its first entry instead of
            // a blank selection.
            if (!_settings.SchedulerMuteMark.HasValue)
            {
                schedulerMuteMarkCombo.SelectedIndex = 0;
            }

            if (!_settings.SchedulerLeaveUnchangedMark.HasValue)
            {
                schedulerLeaveUnchangedMarkCombo.SelectedIndex = 0;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether the save operation is to be applied machine-wide for all users.
    /// </summary>
    public bool IsMachineWideFileSave
    {
        get => _isMachineWideFileSave;
        // SetProperty comes from the generated INotifyPropertyChanged support and raises
        // PropertyChanged only when the value actually changes.
        private set => SetProperty(ref _isMachineWideFileSave, value);
    }

    /// <summary>
    /// Gets the enumeration of colors available to select as a scheduler mark.
    /// </summary>
    public IEnumerable<ColorArgb> ColorSelection => _colorSelection ??= new[]
    {
        ColorArgb.Empty,          Colors.Black.ToArgb(),   Colors.White.ToArgb(),  Colors.LightGray.ToArgb(),   Colors.Red.ToArgb(), Colors.Orange.ToArgb(),
        Colors.Yellow.ToArgb(),   Colors.LawnGreen.ToArgb(),  Colors.Green.ToArgb(),   Colors.Teal.ToArgb(),       Colors.Cyan.ToArgb(), Colors.CornflowerBlue.ToArgb(),
        Colors.Blue.ToArgb(), Colors.MediumOrchid.ToArgb(),  Colors.Magenta.ToArgb()
    };

    /// <summary>
    /// Gets the list of available COM ports of the machine.
    /// </summary>
    public IEnumerable<string> ComPorts
    {
        get
        {
            // The leading empty string offers a "no port" choice. Port names follow, sorted by the
            // default string comparer, so "COM10" sorts before "COM3".
            yield return string.Empty;
            foreach (var portName in PeripheralsDriver.PortNames.OrderBy(portName => portName))
            {
                yield return portName;
            }
        }
    }

    /// <summary>
    /// Gets a list of date formats to select from.
    /// </summary>
    public IEnumerable<string> DateFormatPatterns
    {
        get
        {
            var info = DateTimeFormatInfo.CurrentInfo;
            // The ISO pattern comes first, then the culture's short ('d') and long ('D') date
            // patterns. Distinct keeps first occurrences, so the ISO pattern stays at the top even
            // if the culture also lists it.
            return "yyyy-MM-dd".ToEnumerable().Concat(info.GetAllDateTimePatterns('d'))
                               .Concat(info.GetAllDateTimePatterns('D')).Distinct();
        }
    }

    /// <summary>
    /// Gets a list of time formats to select from.
    /// </summary>
    public IEnumerable<string> TimeFormatPatterns => DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('t')
                                                                       .Concat(DateTimeFormatInfo.CurrentInfo
                                                                                                 .GetAllDateTimePatterns('T')).Distinct();

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // https://docs.microsoft.com/en-us/windows/win32/direct3darticles/graphics-pipeline-acceleration-overview?redirectedfrom=MSDN#AccelerationTiers
        var accelerationTier = RenderCapability.Tier >> 16;
        // RenderCapability.Tier keeps the tier in its high word, so shifting right by 16 yields 0,
        // 1 or 2. Tiers below 2 show a warning that names the tier, or gives the raw number if it
        // falls outside this table.
        string[] tierNames = { "Software", "Partial hardware acceleration", "Full hardware acceleration" };
        if (accelerationTier < 2)
        {
            infoText.Text = string.Format(RenderCapabilityWarning, accelerationTier < 0 || accelerationTier >= tierNames.Length? accelerationTier.ToString() : tierNames[accelerationTier]);
            infoText.Visibility = Visibility.Visible;
        }

        // Puts the caret in the host box with its text selected, so typing replaces it at once.
        hostTextBox.SelectAll();
        hostTextBox.Focus();
        if (HasMachineWideSettings)
        {
            // With machine-wide settings and admin rights, All Users is the default button,
            // Current User is disabled, and the global file can be deleted.
            if (HasAdminPrivilege)
            {
                allUsers.IsDefault        = true;
                currentUser.IsDefault     = false;
                currentUser.IsEnabled     = false;
                deleteConfig.IsEnabled    = true;
                allUsers.Visibility       = Visibility.Visible;
            }
            else
            {
                // For a non-admin user with machine-wide settings, the tabs are locked and only
                // two buttons remain. "OK" (continueNoSave, IsCancel false) returns true, and
                // "Cancel" (deleteConfig, IsCancel true) makes DeleteButton_Click return false
                // without deleting.
                allUsers.IsDefault        = false;
                tabControl.IsEnabled      = false;
                deleteConfig.IsCancel     = true;
                currentUser.IsDefault     = false;
                continueNoSave.IsDefault  = true;
                continueNoSave.SetValue(Grid.RowProperty, 0);
                continueNoSave.SetValue(Grid.ColumnProperty, 0);
                deleteConfig.SetValue(Grid.RowProperty, 0);
                deleteConfig.SetValue(Grid.ColumnProperty, 1);
                label.Visibility          = Visibility.Hidden;
                infoPanel.Visibility      = Visibility.Visible;
                allUsers.Visibility       = Visibility.Hidden;
                currentUser.Visibility    = Visibility.Hidden;
                continueNoSave.Content    = "OK";
                deleteConfig.Content      = "Cancel";
                info.Content = "Settings are managed by your system administrator.";
            }
        }
        else
        {
            // Without a global file there is nothing to delete, so Delete is disabled and Current
            // User is usable.
            currentUser.IsEnabled = true;
            deleteConfig.IsEnabled = false;
            if (HasAdminPrivilege)
            {
                allUsers.IsDefault    = true;
                currentUser.IsDefault = false;
                infoPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                // For a non-admin user, Current User becomes the default "OK" and continueNoSave
                // becomes "Cancel". Because its IsCancel is true, its click returns DialogResult
                // false.
                allUsers.IsDefault       = false;
                currentUser.IsDefault    = true;
                continueNoSave.IsCancel  = true;
                continueNoSave.IsDefault = false;
                continueNoSave.SetValue(Grid.RowProperty, 1);
                continueNoSave.SetValue(Grid.ColumnProperty, 1);
                label.Visibility         = Visibility.Hidden;
                infoPanel.Visibility     = Visibility.Visible;
                allUsers.Visibility      = Visibility.Hidden;
                deleteConfig.Visibility  = Visibility.Hidden;
                currentUser.Content      = "OK";
                continueNoSave.Content   = "Cancel";
                info.Content             = "No global configuration present.";
            }
        }
    }

    private void OnClosed(object sender, EventArgs eventArgs) => UserSettings.Overwrite(Settings);

    private void ConfigurationDialog_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Escape)
        {
            // Escape reuses the continueNoSave handler, so the result follows that button's
            // IsCancel: false where it was relabelled Cancel, true otherwise.
            ContinueNoSaveButton_Click(continueNoSave, e);
        }
    }

    /// <summary>
    /// Returns the inverse of the button's IsCancel, so the same handler serves both as "continue
    /// without saving" and as "Cancel".
    /// </summary>
    private void ContinueNoSaveButton_Click(object sender, RoutedEventArgs e) => DialogResult = !((Button)sender).IsCancel;

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        // In the non-admin machine-wide layout this button acts as Cancel and deletes nothing.
        if (((Button)sender).IsCancel)
        {
            DialogResult = false;
            return;
        }

        var result = MessageBox.Show(this, "Are you sure you want to delete this configuration for all users?",
                                     "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        // When the global delete succeeds, the dialog switches to the no-global-settings state in
        // place: Current User is re-enabled and Delete is disabled.
        if (Settings.DeleteSettings(UserSettings.Type.Global))
        {
            currentUser.IsEnabled = true;
            HasMachineWideSettings = false;
            deleteConfig.IsEnabled = false;
            allUsers.Content = "All Users";
        }
    }

    private void CurrentUserButton_Click(object sender, RoutedEventArgs e)
    {
        // Normalises the settings before DialogResult is set and before SaveConfig writes them.
        Coerce();
        // Cleared because a declined "All Users" save leaves it set, and SaveConfig reads it.
        IsMachineWideFileSave = false;
        DialogResult = true;
        SaveConfig();
    }

    private void AllUsersButton_Click(object sender, RoutedEventArgs e)
    {
        Coerce();
        // Unlike Current User, DialogResult is not set here. SaveConfig sets it only after the Yes
        // confirmation, so declining leaves the dialog open.
        IsMachineWideFileSave = true;
        SaveConfig();
    }

    private void FullScreenCheck_Checked(object sender, RoutedEventArgs e)
    {
        // Full screen, frameless and fit-to-panel exclude each other: checking any one of them
        // clears the other two.
        framelessCheck.IsChecked = false;
        fitToPanel.IsChecked = false;
    }

    private void FramelessCheck_Checked(object sender, RoutedEventArgs e)
    {
        fullScreenCheck.IsChecked = false;
        fitToPanel.IsChecked = false;
    }

    private void PanelColorButton_Click(object sender, RoutedEventArgs e)
    {
        // Seeded with the current panel colour; Settings and the button brush change only when the
        // colour dialog returns true.
        var dialog = new ColorDialog
        {
            Owner = this,
            SelectedColor = Settings.PanelColor.ToColor()
        };
        if (dialog.ShowDialog() == true)
        {
            Settings.PanelColor = dialog.SelectedColor.ToArgb();
            panelColorButton.Background = new SolidColorBrush(dialog.SelectedColor);
        }
    }

    /// <summary>
    /// Background image and abstract background exclude each other, and the paired handler below
    /// clears the opposite box.
    /// </summary>
    private void BackgroundImageCheck_Checked(object sender, RoutedEventArgs e) => abstractBackgroundCheck.IsChecked = false;

    private void AbstractBackgroundCheck_Checked(object sender, RoutedEventArgs e) => backgroundImageCheck.IsChecked = false;

    private void FitToPanel_Checked(object sender, RoutedEventArgs e)
    {
        fullScreenCheck.IsChecked = false;
        framelessCheck.IsChecked = false;
    }

    private void DateFormatsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (dateFormatsCombo.SelectedItem is string pattern)
        {
            // Only string items are previewed; with a null selection the label keeps its last
            // example.
            dateFormatExampleLabel.Content = _sampleDateTime.ToString(pattern);
        }
    }

    private void TimeFormatsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (timeFormatsCombo.SelectedItem is string pattern)
        {
            timeFormatExampleLabel.Content = _sampleDateTime.ToString(pattern);
        }
    }

    private void DateFormatsCombo_TextChanged(object sender, TextChangedEventArgs e)
    {
        string pattern = dateFormatsCombo.Text;
        // Runs at most twice. If the typed pattern throws, for example an unterminated quote such
        // as "'abc", the ISO fallback is previewed instead and the pattern is marked invalid.
        for(;;)
        {
            try
            {
                dateFormatExampleLabel.Content = _sampleDateTime.ToString(pattern);
                _hasValidDatePattern           = true;
                return;
            }
            catch
            {
                pattern              = @"yyyy-MM-dd";
                _hasValidDatePattern = false;
            }
        }
    }

    private void TimeFormatsCombo_TextChanged(object sender, TextChangedEventArgs e)
    {
        string pattern = timeFormatsCombo.Text;
        // Works like the date handler: an invalid pattern previews "HH:mm:ss" and clears
        // _hasValidTimePattern.
        for(;;)
        {
            try
            {
                timeFormatExampleLabel.Content = _sampleDateTime.ToString(pattern);
                _hasValidTimePattern           = true;
                return;
            }
            catch
            {
                pattern              = @"HH:mm:ss";
                _hasValidTimePattern = false;
            }
        }
    }

    private void SchedulerMuteMarkCombo_Loaded(object sender, RoutedEventArgs e)
    {
        // A null mark and ColorArgb.Empty both select the first ColorSelection entry, which is
        // ColorArgb.Empty.
        if (Settings.SchedulerMuteMark is null || Settings.SchedulerMuteMark == ColorArgb.Empty)
        {
            schedulerMuteMarkCombo.SelectedItem = ColorSelection.FirstOrDefault();
        }
    }

    private void SchedulerLeaveUnchangedMarkCombo_Loaded(object sender, RoutedEventArgs e)
    {
        if (Settings.SchedulerLeaveUnchangedMark is null || Settings.SchedulerLeaveUnchangedMark == ColorArgb.Empty)
        {
            schedulerLeaveUnchangedMarkCombo.SelectedItem = ColorSelection.FirstOrDefault();
        }
    }

    private void SaveConfig()
    {
        // Overwrite runs before the confirmation, so a declined All Users save still leaves the
        // edited settings in UserSettings, just not saved to disk.
        UserSettings.Overwrite(Settings);
        if (IsMachineWideFileSave)
        {
            // Only a Yes both writes the global file and closes the dialog with true. A No returns
            // with nothing saved and the dialog still open.
            var result = MessageBox.Show(this, "Are you sure you want to save this configuration for all users?",
                                         "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                UserSettings.Save(UserSettings.Type.Global);
                DialogResult = true;
            }
        }
        else
        {
            UserSettings.Save(UserSettings.Type.User);
        }
    }

    /// <summary>
    /// Folds "no mark" into one form by storing ColorArgb.Empty as null. It also replaces any
    /// pattern flagged invalid with the fallback that the preview showed for it.
    /// </summary>
    private void Coerce()
    {
        if (_settings.SchedulerMuteMark is null || _settings.SchedulerMuteMark == ColorArgb.Empty)
        {
            _settings.SchedulerMuteMark = null;
        }

        if (_settings.SchedulerLeaveUnchangedMark is null || _settings.SchedulerLeaveUnchangedMark == ColorArgb.Empty)
        {
            _settings.SchedulerLeaveUnchangedMark = null;
        }

        if (!_hasValidDatePattern)
        {
            _settings.DateFormat = @"yyyy-MM-dd";
        }

        if (!_hasValidTimePattern)
        {
            _settings.TimeFormat = @"HH:mm:ss";
        }
    }
}
