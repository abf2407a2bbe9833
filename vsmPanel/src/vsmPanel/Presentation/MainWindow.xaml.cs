/*
 * Hosts one panel in a WPF window and ties it to the Kernel singleton and the user and runtime
 * settings. The constructor applies the saved size and mode settings and the opacity. It
 * subscribes to kernel and settings events and binds panelPage to the given panel or the kernel's
 * first one. It also builds the update overlay and its countdown timer. OnLoaded finishes the
 * full-screen and frameless layout. OnClosing stores the position, and OnClosed unsubscribes,
 * removes the panel from the kernel and shuts the application down once no panels remain. A
 * firmware update flows from FirmwareAvailable, which shows a button, to FirmwareUpdating, which
 * starts a countdown that launches an elevated updater and then quits.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using pFLLib;
using vsmPanel.Base;
using vsmPanel.Core;
using vsmPanel.Dom;
using vsmPanel.Presentation.Controls;
using vsmPanel.Presentation.Dialogs;
using vsmPanel.Presentation.State;
using vsmPanel.Presentation.XamlHelpers;
using vsmPanel.Serialization;
using MessageBox=System.Windows.MessageBox;
using Panel=vsmPanel.Dom.Panel;

namespace vsmPanel.Presentation;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    #region Constructors

    /// <summary>
    /// When null is passed, the kernel must hold at least one panel, because panelProxy.Number is
    /// read a few lines below.
    /// </summary>
    public MainWindow(PresentationBinding.PanelProxy panelProxy)
    {
        // Set before anything else, so Current always refers to the most recently constructed
        // window, even when several are open.
        Current = this;
        UserSettings settings = UserSettings.Instance;

        InitializeComponent();
        Left = settings.MainWindowPosition.Left;
        Top = settings.MainWindowPosition.Top;
        Width = settings.MainWindowPosition.Width;
        Height = settings.MainWindowPosition.Height;

        // Frameless and fit-to-panel both size the window to its content, but only frameless also
        // removes the chrome and resizing.
        if (settings.IsFrameless)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        if (settings.IsFitToPanelEnabled)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        // The cursor is hidden over the full-screen window but stays an arrow over the dynamic
        // toolbar, so the toolbar can still be used.
        if (settings.IsFullScreen && !settings.IsFullScreenMouseCursorVisible)
        {
            Cursor = Cursors.None;
            dynamicToolBarCanvas.Cursor = Cursors.Arrow;
        }

      // Any opacity other than 1 (within a 0.001 tolerance) is applied to the window, which then
      // needs to be borderless, because WPF allows transparency only with WindowStyle None, and it
      // must be set before the window is shown.
      if (Math.Abs(RuntimeSettings.Instance.Opacity - 1.0) > 0.001)
      {
         WindowStyle = WindowStyle.None;
         AllowsTransparency = true;
         Opacity = RuntimeSettings.Instance.Opacity;
      }

        // These handlers are on a singleton that outlives the window, so OnClosed removes each one
        // again.
        Kernel kernel = Kernel.Instance;
        kernel.ConnectionLost += CloseChildWindows;
        kernel.RemoteConfigurationStateChanged += CloseChildWindows;
        kernel.FirmwareUpdating += OnFirmwareUpdating;
        kernel.FirmwareAvailable += NotifyFirmwareAvailable;

        if (panelProxy == null)
        {
            panelProxy = kernel.Panels.FirstOrDefault();
        }

        panelPage.PanelProxy = panelProxy;
        Title = GetWindowTitleForPanelNumber(panelProxy.Number);
        Topmost = RuntimeSettings.Instance.IsTopMostWindow;

        // Must run after InitializeComponent, because it needs the named grid.
        AddUpdateAdornerLayer();

        settings.PropertyChanged += Settings_PropertyChanged;

        // The view model is attached last, after the panel proxy and title are in place.
        DataContext = new ViewModels.MainWindowViewModel();
    }
    /// <summary>
    /// Passes null, so the window shows the kernel's first panel.
    /// </summary>
    public MainWindow() : this(null)
    {
    }

    #endregion // Constructors

    #region Properties

    /// <summary>
    /// Gets the <see cref="MainWindow"/> that is currently visible in the context of this assembly.
    /// </summary>
    public static MainWindow Current { get; private set; }

    #endregion // Properties

    #region Methods

    internal static string GetWindowTitleForPanelNumber(int panelNumber)
    {
      // For panel 3 this gives "<IdLabel> 3 - <ApplicationTitle>", with both parts taken from the
      // resources.
      return $"{Properties.Resources.IdLabel} {panelNumber} - {Properties.Resources.ApplicationTitle}";
   }

    /// <summary>
    /// Called on <see cref="Kernel.ConnectionLost"/>.
    /// </summary>
    protected virtual void CloseChildWindows(object sender,
                                             EventArgs e)
    {
      // Both event overloads exist only to match the two event signatures, and both forward to the
      // parameterless CloseChildWindows.
      CloseChildWindows();
   }

    /// <summary>
    /// Called on <see cref="Kernel.RemoteConfigurationStateChanged"/>.
    /// </summary>
    protected virtual void CloseChildWindows(object sender,
                                             Kernel.RemoteConfigurationStateChangedArgs e)
    {
      CloseChildWindows();
   }

    /// <summary>
    /// Static, so one flag is shared by every MainWindow; once a countdown has started, later
    /// FirmwareUpdating events in any window do nothing.
    /// </summary>
    private static bool s_updateCountdownStarted;

    private void OnFirmwareUpdating(object sender,
                                    EventArgs e)
    {
        // The countdown timer is created in AddUpdateAdornerLayer, so the null check only
        // matters if the event fires before that. Only one window runs the countdown.
        if (_updateCountdown == null || s_updateCountdownStarted)
        {
            return;
        }
        s_updateCountdownStarted = true;
        _updateCountdown.Start();
    }

    protected void NotifyFirmwareAvailable(object sender,
                                           EventArgs e)
    {
        // In windowed modes this event has no effect here; only full screen shows the button.
        if (UserSettings.Instance.IsFullScreen)
        {
            firmwareAvailableButton.Visibility = Visibility.Visible;
                // If the storyboard resource is missing, the button still appears, just without
                // blinking; the animation is targeted by name within this window's scope.
                if (TryFindResource("blinkingAnimation") is System.Windows.Media.Animation.Storyboard s)
                {
                    System.Windows.Media.Animation.Storyboard.SetTargetName(s, firmwareAvailableButtonText.Name);
                    s.Begin(this);
                }
        }
    }

    /// <summary/>
    /// <param name="e"/>
    protected override void OnClosing(CancelEventArgs e)
    {
            // Closing handlers run in base.OnClosing and may cancel, so settings are written only
            // if the close goes ahead.
            base.OnClosing(e);
            if (e.Cancel) return;

            UserSettings settings = UserSettings.Instance;
            // Closing while minimized leaves the previously stored position untouched.
            if (WindowState != WindowState.Minimized)
            {
                settings.MainWindowPosition = new Rect { X = Left, Y = Top, Width = Width, Height = Height };

                PresentationBinding.PanelProxy panelProxy = panelPage.PanelProxy;
                if (panelProxy != null)
                {
                    // Also kept per panel number, so each panel ID has its own remembered
                    // location.
                    NestedSettings.Instance.SetMainWindowLocation(panelProxy.Number, new Point(Left, Top));
                }
            }
        }

    /// <summary/>
    /// <param name="e"/>
    protected override void OnClosed(EventArgs e)
    {
            base.OnClosed(e);
            // Read before the panel is removed from the kernel below.
            PresentationBinding.PanelProxy panelProxy = panelPage.PanelProxy;

            Kernel kernel = Kernel.Instance;
            kernel.ConnectionLost -= CloseChildWindows;
            kernel.RemoteConfigurationStateChanged -= CloseChildWindows;
            kernel.FirmwareUpdating -= OnFirmwareUpdating;
            kernel.FirmwareAvailable -= NotifyFirmwareAvailable;
            UserSettings.Instance.PropertyChanged -= Settings_PropertyChanged;
            if (panelProxy != null)
            {
                kernel.RemovePanel(panelProxy);
            }

            // if no more panels, we are through...
            if (!kernel.Panels.Any())
            {
                // The last window to close ends the process; while other panels remain, their
                // windows keep it running.
                App.Current.Shutdown();
            }
        }

    /// <summary/>
    private void OnLoaded(object sender,
                          RoutedEventArgs e)
    {
      UserSettings settings = UserSettings.Instance;
      // Frameless and full-screen modes hide the fixed toolbar; otherwise only the fit-to-window
      // state is applied.
      if (settings.IsFrameless || settings.IsFullScreen)
      {
         fixedToolBar.Visibility = Visibility.Collapsed;

         if (settings.IsFullScreen)
         {
            WindowStyle = WindowStyle.None;
            frameBox.IsScrollBox = false;
            dynamicToolBarCanvas.Visibility = UserSettings.Instance.IsFullScreenToolbarEnabled ? Visibility.Visible : Visibility.Collapsed;
            // Unlike the constructor's tolerance check, this is an exact comparison, so the info
            // text and redundancy status appear only at an opacity of exactly 1.0.
            if (RuntimeSettings.Instance.Opacity == 1.0)
            {
               fullScreenInfoText.Visibility = Visibility.Visible;
               redundancyStatus.Visibility = Visibility.Visible;
            }
            // With WindowStyle None, maximizing makes the window cover the whole screen.
            WindowState = WindowState.Maximized;
         }

         if (settings.IsFrameless)
         {
            // The result is ignored; without desktop composition, the frameless window simply gets
            // no glass border.
            AeroGlassHelper.ExtendGlass(this, new Thickness(5));
         }
      }
      else
      {
         OnUpdateFitToWindowState();
      }
   }

    /// <summary/>
    private void ExportConfiguration_Click(object sender,
                                            RoutedEventArgs e)
    {
            // The export lands next to the executable unless the chosen name is rooted, in which
            // case Path.Combine returns that name unchanged.
            string currentDirectory = AppContext.BaseDirectory;

            try
            {
                if (ExportUserSettingsDialog.Show(this, out string fileName))
                {
                    string outputPath = Path.Combine(currentDirectory, fileName);

                    UserSettingsContract contract = UserSettingsContract.New(UserSettings.Instance);
                    contract.Serialize(outputPath);

                    Clipboard.SetText(currentDirectory);
                    VsmMessageBox.Show(this, $"The configuration has been written to {outputPath}. This directory has been copied to the clipboard.",
                                       "Export complete.",
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Information,
                                       MessageBoxResult.None,
                                       WindowStartupLocation.CenterOwner);
                }
            }
            catch (Exception ex)
            {
                // Any failure from the dialog, the serialization or the clipboard ends up here as
                // a warning, and nothing is rethrown.
                VsmMessageBox.Show(this, ex.Message, "Failed to export configuration.",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Warning,
                                   MessageBoxResult.None,
                                   WindowStartupLocation.CenterOwner);
            }
        }

    /// <summary>
    /// Called when requesting a change of panel number.
    /// </summary>
    private void PanelEvent_RequestPanelNumberChange(object sender,
                                                     RoutedEventArgs e)
    {
            PresentationBinding.PanelProxy panelProxy = panelPage.PanelProxy;
            // Does nothing when no panel is bound or the panel ID is configured read-only.
            if (panelProxy == null || UserSettings.Instance.IsPanelIdReadOnly)
            {
                return;
            }

            PanelNumberDialog dlg = new PanelNumberDialog { Owner = this, PanelNumber = panelProxy.Number, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            // If the kernel throws here, the title keeps the old number.
            Kernel.Instance.ChangePanelNumber(panelProxy, dlg.PanelNumber);

            Title = GetWindowTitleForPanelNumber(dlg.PanelNumber);
        }

    private void IdButton_Click(object sender,
                                RoutedEventArgs e)
    {
            // Raised as a routed event from this window instead of opening the dialog directly.
            PanelEvents.RaiseRequestPanelNumberChangeEvent(this);
        }

    private void CloseButton_Click(object sender,
                                   RoutedEventArgs e)
    {
            Close();
        }

    private void PanelPage_MouseLeftButtonDown(object sender,
                                               MouseButtonEventArgs e)
    {
      // Dragging applies only when the window has no system title bar, which is the case when it
      // is frameless or translucent.
      if (UserSettings.Instance.IsFrameless ||
          RuntimeSettings.Instance.Opacity != 1)
      {
         // Clicks on panel elements are left to the panel; clicks anywhere else, including sources
         // that are not DependencyObjects, move the window.
         if (!(e.OriginalSource is DependencyObject origPnl) ||
             !PanelVisual.GetIsPanelElement(origPnl))
         {
            // DragMove throws unless the left button is down at the moment of the call.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
               DragMove();
            }
         }
      }
   }

    /// <summary/>
    private void Settings_PropertyChanged(object sender,
                                          PropertyChangedEventArgs e)
    {
      // Only the fit-to-window setting reacts here; every other property change is ignored.
      switch (e.PropertyName)
      {
         case "IsFitToWindowEnabled":
            OnUpdateFitToWindowState();
            break;
      }
   }

    private void FirmwareAvailableButton_Click(object sender,
                                               RoutedEventArgs e)
    {
            var kernel = Kernel.Instance;
            // Prompts for administrator credentials with this window as the owner. On success the
            // kernel is told that a VsmInternal operation is permitted and the button is hidden;
            // on failure the button stays visible.
            if (kernel.SecurityManager.ValidateLocalCredentials(needsAdmin: true,
                                                             hwndParent: new WindowInteropHelper(this).Handle))
            {
                kernel.OnOperationPermitted(sender, PermissonType.VsmInternal);
                firmwareAvailableButton.Visibility = Visibility.Collapsed;
            }
        }

    private void OnUpdateFitToWindowState()
    {
      // When fit-to-window is off, the frame becomes a scroll box instead of scaling its content.
      frameBox.IsScrollBox = !UserSettings.Instance.IsFitToWindowEnabled;
   }

    private void CloseChildWindows()
    {
      // Content sizing is re-applied first, so the window snaps back to the panel once dialogs are
      // gone.
      if (UserSettings.Instance.IsFitToPanelEnabled)
      {
         SizeToContent = SizeToContent.WidthAndHeight;
      }

      // closing opened dialogs
      System.Windows.Forms.FormCollection openForms = System.Windows.Forms.Application.OpenForms;
      // Closing a form removes it from OpenForms, so the loop walks backwards from the last index
      // and ignores errors from a collection that changed meanwhile.
      int formCount = openForms.Count;
      for (int i = formCount - 1; i >= 0; --i)
      {
         try
         {
            openForms[i].Close();
         }
         // would be nice if formCollection allowed changes while iterating over it
         catch (ArgumentOutOfRangeException) {}
         catch (InvalidOperationException) {}
         catch (NullReferenceException) {}
      }

      // Owned WPF windows are closed next, and errors on one entry are swallowed so the rest still
      // get closed.
      WindowCollection toolWindows = OwnedWindows;
      int toolWindowCount = toolWindows.Count;
      for (int i = 0; i < toolWindowCount; ++i)
      {
         try
         {
            toolWindows[i].Close();
         }
         catch (ArgumentOutOfRangeException) {}
         catch (NullReferenceException) {}
      }
   }

    /// <summary>
    /// Created in AddUpdateAdornerLayer and started only by OnFirmwareUpdating.
    /// </summary>
    private DispatcherTimer _updateCountdown;
    private int             _countDown = 10;
    /// <summary>
    /// The ProgramData folder that holds Update.pFL and the copied updater executable.
    /// </summary>
    private readonly string _productUpdatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Virtual Studio Manager");

    /// <summary>
    /// Builds the overlay that shows the update countdown. It is visible whenever
    /// UiState.UpdatingInProgress is true, through the Boolean-to-visibility converter.
    /// </summary>
    private void AddUpdateAdornerLayer()
    {
            var adorner = new AdornerControl(mainWindow)
            {
                FontSize = 14,
                OverlayedText = $"vsmPanel will quit and update itself in {_countDown} seconds",
                Typeface = new Typeface(FontFamily, FontStyles.Italic, FontWeights.Bold, FontStretch),
            };
            var vis = new BooleanToVisibilityConverter();
            var binding = new Binding { Source = UiState.Instance, Path = new PropertyPath("UpdatingInProgress"), Converter = vis };
            adorner.SetBinding(VisibilityProperty, binding);
            // The window's template, whose decorator holds the adorner layer above the grid, is
            // applied only when the window is laid out, so the overlay is added once it has loaded.
            Loaded += (o, e) => AdornerLayer.GetAdornerLayer(mainWindow)?.Add(adorner);
            _updateCountdown = new DispatcherTimer();
            // The count starts at 10 and drops by one each second. The tick that reaches 6 (about
            // 4 s in) starts the updater, the one that reaches 4 hides its console, and the 11th
            // tick, reaching -1, shuts the application down.
            _updateCountdown.Tick += (o, e) =>
            {
                _countDown--;
                if (_countDown >= 0)
                {
                    if (_countDown == 6)
                    {
                        InstallUpdate();
                    }
                    if (_countDown == 4)
                    {
                        HideConsoleWindow();
                    }
                    adorner.OverlayedText = $"vsmPanel will quit and update itself in {_countDown} seconds";
                    adorner.InvalidateVisual();
                }
                else
                {
                    App.Current.Shutdown();
                }
            };
            // A one-second interval keeps the displayed number equal to the seconds left.
            _updateCountdown.Interval = new TimeSpan(0, 0, 1);
        }

    private void InstallUpdate()
    {
            var sm = Kernel.Instance.SecurityManager;
            string updatePflFullPath = Path.Combine(_productUpdatePath, "Update.pFL");
            // sanity check
            var pflFile = PflReader.Read(updatePflFullPath, null, null, 1);
            // The first entry of the update package must be of type Framework, or a
            // FileFormatException is thrown; First() also throws on an empty package.
            FileEntry updateExe = pflFile.Files.First();
            if (updateExe.Type != FileEntryType.Framework)
            {
                throw new FileFormatException(new Uri(updateExe.Path), "Firmware has wrong format.");
            }
            // Overwrites any earlier copy; this is the executable launched below.
            File.Copy(updateExe.Path, Path.Combine(_productUpdatePath, "vsmPanel.Update.exe"), true);

            var processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            var startInfo = new System.Diagnostics.ProcessStartInfo();
            string credStr = string.Empty;
            // When a credential is present, the password is ASCII-encoded, encrypted and
            // Base64-encoded. Double quotes are removed from the user name, so neither value can
            // end its quoted argument early.
            if (sm.CurrentCredential != null)
            {
                var cr = new Lib.Security.SimpleCrypto();
                NetworkCredential nc = sm.CurrentCredential;
                var encPwd = Convert.ToBase64String(cr.Encrypt(System.Text.Encoding.ASCII.GetBytes(nc.Password)));
                string userName = nc.UserName?.Replace("\"", string.Empty);
                credStr = $" -username=\"{userName}\" -password=\"{encPwd}\"";
            }
            startInfo.UseShellExecute = true; /* must run in this way for the console window to be hidden - weird...*/
            startInfo.WorkingDirectory = _productUpdatePath;
            startInfo.CreateNoWindow = true;
            startInfo.FileName = "vsmPanel.Update.exe";
            // The RunAs verb requests elevation, which works only with UseShellExecute true; if
            // the user declines, Process.Start throws.
            startInfo.Verb = "RunAs";
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            if (RuntimeSettings.Instance.IsTouchModeEnabled)
            {
                // For example: -source="<update folder>\Update.pFL" -processid=1234 -username="u"
                // -password="<base64>" /touchmode.
                startInfo.Arguments = $"-source=\"{updatePflFullPath}\" -processid={processId}{credStr} /touchmode";
            }
            else
            {
                startInfo.Arguments = $"-source=\"{updatePflFullPath}\" -processid={processId}{credStr}";
            }
            System.Diagnostics.Process.Start(startInfo);
        }

    private SecureString MakeSecureString(string text)
       {
            // Copies each character into a new SecureString; an empty string gives an empty one.
            var res = new SecureString();
            foreach (char ch in text)
            {
                res.AppendChar(ch);
            }
            return res;
        }

    private void HideConsoleWindow()
    {
            // Runs two ticks after InstallUpdate and looks for a top-level window titled with the
            // updater's full path; if none is found, nothing is hidden.
            string foundWindow = Path.Combine(_productUpdatePath, "vsmPanel.Update.exe");
            var wh = Lib.Interop.PInvoke.FindWindow(null, foundWindow);
            if (wh != IntPtr.Zero)
            {
                Lib.Interop.PInvoke.ShowWindow(wh, Lib.Interop.EShowWindowStyle.SW_HIDE);
            }
        }

        /// <summary>
    /// For testing only
    /// </summary>
    private void OpenShuffleView_Click(object sender, RoutedEventArgs e)
    {
      // The view model is built for this window's panel and filled with debug data before being
      // shown in a modal test window.
      ShuffleViewPageItem shuffleViewModel = Kernel.Instance.ProxyFactory.CreateShuffleViewPageItem(panelPage.PanelProxy);
      shuffleViewModel.GenerateDebugData_64();

      TestWindow tw = new TestWindow { Owner = this, Choose = ChooseView.Shuffle, Model = shuffleViewModel };
      tw.ShowDialog();
   }

    /// <summary>
    /// For testing only
    /// </summary>
    private void OpenGenericListView_Click(object sender, RoutedEventArgs e)
    {
      Controls.GenericList.Mock.MockGenericList mockGl = new Controls.GenericList.Mock.MockGenericList();
      mockGl.GenerateDebug(false);
      // The page item is created for this window's panel and shown in a modal test window owned by
      // this one.
      PageItem glModel = Kernel.Instance.ProxyFactory.CreateGenericListViewPageItem(panelPage.PanelProxy);

      TestWindow tw = new TestWindow { Owner = this, Choose = ChooseView.GenericList, Model = glModel };
      tw.ShowDialog();
   }

    #endregion // Methods
}
