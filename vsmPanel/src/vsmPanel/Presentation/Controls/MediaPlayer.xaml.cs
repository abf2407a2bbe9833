/*
 * Lists playable media files from a chosen folder and the available video capture devices, and
 * plays whichever one the user double-clicks. LoadSource takes the extension of the file path or
 * device string, looks it up in a static extension-to-factory table, and creates a new
 * MediaVisual. It moves three value-change listeners from the old visual to the new one before
 * opening the source. The seek bar and the visual's playback position update each other, and two
 * drag flags stop them from fighting. On unload, or when the kernel releases, the folder and any
 * DirectShow device are saved to the settings and restored on the next load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using vsmPanel.Core;
using vsmPanel.Lib.Collections;
using vsmPanel.Lib.Controls.Wpf.Extensions;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.Controls.Media;

namespace vsmPanel.Presentation.Controls;

public partial class MediaPlayer : UserControl
{
    /// <summary>
    /// Holds the visual LoadSource created; it is null before the first load or when the extension
    /// had no factory.
    /// </summary>
    public static readonly DependencyProperty MediaVisualProperty = DependencyProperty.Register(
        "MediaVisual", typeof(MediaVisual), typeof(MediaPlayer), new FrameworkPropertyMetadata(null, MediaVisualPropertyChanged));

    /// <summary>
    /// Setting this rescans the folder and replaces AudioFilesInCurrentDirectory.
    /// </summary>
    public static readonly DependencyProperty CurrentDirectoryProperty = DependencyProperty.Register(
        "CurrentDirectory", typeof(string), typeof(MediaPlayer), new FrameworkPropertyMetadata(null, CurrentDirectoryPropertyChanged));

    public static readonly DependencyProperty AudioFilesInCurrentDirectoryProperty = DependencyProperty.Register(
        "AudioFilesInCurrentDirectory", typeof(IEnumerable<FileInfo>), typeof(MediaPlayer), new FrameworkPropertyMetadata(null, AudioFilesInCurrentDirectoryPropertyChanged));

    /// <summary>
    /// Mirrors whether the current visual has a mark-in position; only
    /// mediaVisual_MarkInPositionChanged updates it.
    /// </summary>
    public static readonly DependencyProperty HasMarkInProperty = DependencyProperty.Register(
        "HasMarkIn", typeof(bool), typeof(MediaPlayer), new FrameworkPropertyMetadata(default(bool)));

    public static readonly DependencyProperty HasMarkOutProperty = DependencyProperty.Register(
        "HasMarkOut", typeof(bool), typeof(MediaPlayer), new FrameworkPropertyMetadata(default(bool)));

    /// <summary>
    /// Set on load from a deferred Select, so each enumeration creates new VideoDeviceInfo objects
    /// over the device list fetched at that moment.
    /// </summary>
    public static readonly DependencyProperty VideoDevicesProperty = DependencyProperty.Register(
        "VideoDevices", typeof(IEnumerable<VideoDeviceInfo>), typeof(MediaPlayer), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Keys include the leading dot, matching what FileInfo.Extension and Path.GetExtension return;
    /// a key's presence decides both which files are listed and which sources can be loaded.
    /// </summary>
    private static Dictionary<string, Func<MediaVisual>> s_mediaVisualsByExtension = new(new CaseInsensitiveStringComparer());

    #region Constructors

    static MediaPlayer()
    {
        // File types share one factory delegate, but each call still builds a new
        // LocalUriMediaVisual; ".dshow" is the suffix that VideoDeviceInfo.ToString appends, so
        // device entries are routed to DirectShowMediaVisual.
        Func<MediaVisual> mediaVisualFactory = () => new LocalUriMediaVisual();
        s_mediaVisualsByExtension[".dshow"] = () => new DirectShowMediaVisual();
        s_mediaVisualsByExtension[".wav"] = mediaVisualFactory;
        s_mediaVisualsByExtension[".mp3"] = mediaVisualFactory;
        s_mediaVisualsByExtension[".wma"] = mediaVisualFactory;
        s_mediaVisualsByExtension[".mpg"] = mediaVisualFactory;
        s_mediaVisualsByExtension[".mpeg"] = mediaVisualFactory;
        s_mediaVisualsByExtension[".wmv"] = mediaVisualFactory;
        s_mediaVisualsByExtension[".avi"] = mediaVisualFactory;
    }

    public MediaPlayer()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    #endregion

    #region Properties
    
    public MediaVisual MediaVisual
    {
        get => (MediaVisual)GetValue(MediaVisualProperty);
        set => SetValue(MediaVisualProperty, value);
    }

    private static void MediaVisualPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        MediaPlayer player = (MediaPlayer)obj;
    }

    public string CurrentDirectory
    {
        get => (string)GetValue(CurrentDirectoryProperty);
        set => SetValue(CurrentDirectoryProperty, value);
    }

    private static void CurrentDirectoryPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        MediaPlayer player = (MediaPlayer)obj;
        string newValue = (string)e.NewValue;
        // Filters by presence in the factory table, so the list shows exactly the files LoadSource
        // can open.
        Func<string, bool> isSupportedExtension = extension => s_mediaVisualsByExtension.ContainsKey(extension);

        // A null, missing or unreadable directory throws; the empty catch then leaves the previous
        // file list in place.
        try {
            DirectoryInfo directory = new DirectoryInfo(newValue);
            IEnumerable<FileInfo> files = directory.GetFiles().Where(file => isSupportedExtension(file.Extension));
            // ToArray runs the query once, so bindings that enumerate the list do not rescan the
            // disk.
            player.AudioFilesInCurrentDirectory = files.ToArray();
        }
        catch (Exception) { }
    }

    public IEnumerable<FileInfo> AudioFilesInCurrentDirectory
    {
        get => (IEnumerable<FileInfo>)GetValue(AudioFilesInCurrentDirectoryProperty);
        set => SetValue(AudioFilesInCurrentDirectoryProperty, value);
    }

    private static void AudioFilesInCurrentDirectoryPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        MediaPlayer player = (MediaPlayer)obj;
    }

    public bool HasMarkIn
    {
        get => (bool)GetValue(HasMarkInProperty);
        set => SetValue(HasMarkInProperty, value);
    }

    public bool HasMarkOut
    {
        get => (bool)GetValue(HasMarkOutProperty);
        set => SetValue(HasMarkOutProperty, value);
    }

    public IEnumerable<VideoDeviceInfo> VideoDevices
    {
        get => (IEnumerable<VideoDeviceInfo>)GetValue(VideoDevicesProperty);
        set => SetValue(VideoDevicesProperty, value);
    }

    #endregion

    #region Event Handlers

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Releasing runs the same save as Unloaded, and Unloaded unsubscribes again, so repeated
        // loads do not stack handlers.
        Kernel.Instance.Releasing += Kernel_Releasing;

        // Assigning here triggers CurrentDirectoryPropertyChanged, which fills the file list.
        CurrentDirectory = UserSettings.Instance.AudioPlayerPath;
        VideoDevices = VideoCapture.GetVideoDevices().Select((device, index) => new VideoDeviceInfo(index, device.Name));

        // The thumb is found in the seek bar's template; if it is missing, the drag handlers are
        // never attached, and DragCompleted is the only place that sets _seekBarTakeFlag.
        Track track = seekBar.FindVisualChild<Track>("PART_Track");
        if(track != null) {
            Thumb thumb = track.Thumb;
            if(thumb != null) {
                thumb.DragStarted += seekBarThumb_DragStarted;
                thumb.DragCompleted += seekBarThumb_DragCompleted;
            }
        }

        // Only a DirectShow device string is ever persisted, so this reopens the last capture
        // device and never a file.
        string lastSource = RuntimeSettings.Instance.MediaVisualPlaybackDevice;
        if(lastSource != null) {
            LoadSource(lastSource);
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Kernel.Instance.Releasing -= Kernel_Releasing;
        UserSettings.Instance.AudioPlayerPath = CurrentDirectory;
        RuntimeSettings.Instance.MediaVisualPlaybackDevice = MediaVisual is DirectShowMediaVisual ? MediaVisual.OpenedSource : null; // don't save local file URIs
    }

    private void Kernel_Releasing(object sender, EventArgs e)
    {
        // OnUnloaded ignores its arguments, so passing nulls is enough to save the settings.
        OnUnloaded(null, null);
    }

    private void browseForFolderButton_Click(object sender, RoutedEventArgs e)
    {
        string selectedPath = PresentationUtility.BrowseForFolder(this.GetParentWindow(), CurrentDirectory, isNewFolderEnabled: false);
        if(selectedPath.IsVisible()) {
            CurrentDirectory = selectedPath;
        }
    }

    #region ListView

    private void fileListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement element = sender as FrameworkElement;
        if(element != null) {
            // File list items are bound to FileInfo objects, so the DataContext gives the full
            // path to open.
            FileInfo info = element.DataContext as FileInfo;
            if(info != null) {
                LoadSource(info.FullName);
            }
        }
    }

    #endregion

    #region Video ListBox

    private void deviceListItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement element = sender as FrameworkElement;
        if(element != null) {
            VideoDeviceInfo info = element.DataContext as VideoDeviceInfo;
            if(info != null) {
                // For index 3 and name "Cam", ToString gives "03: Cam.dshow"; its extension
                // ".dshow" selects DirectShowMediaVisual, and the whole string is passed to Open.
                LoadSource(info.ToString());
            }
        }
    }

    #endregion

    #region Player

    private void playButton_Click(object sender, RoutedEventArgs e)
    {
        if(MediaVisual != null) {
            // A single button toggles: it pauses while playing, otherwise it plays.
            if(MediaVisual.PlaybackState == MediaPlaybackState.Playing)
                MediaVisual.Pause();
            else
                MediaVisual.Play();
        }
    }

    private void pauseButton_Click(object sender, RoutedEventArgs e)
    {
        MediaVisual.IfNotNull(obj => obj.Pause());
    }

    private void stopButton_Click(object sender, RoutedEventArgs e)
    {
        MediaVisual.IfNotNull(obj => obj.Stop());
    }

    private void loopButton_Click(object sender, RoutedEventArgs e)
    {
        // Flips the visual's current loop state rather than setting a fixed value.
        MediaVisual.IfNotNull(obj => obj.SetLoopMode(!obj.IsLoopEnabled));
    }

    /// <summary>
    /// True only inside DragCompleted, so value changes made by playback updates never seek back
    /// into the media.
    /// </summary>
    private bool _seekBarTakeFlag;

    /// <summary>
    /// Sender and args are unused, which lets DragCompleted call this directly with nulls; the
    /// value is in seconds.
    /// </summary>
    private void seekBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // jump only when "user" changes value
        if(_seekBarTakeFlag && !_isSeekBarDragging)
            MediaVisual.IfNotNull(obj => obj.Seek(TimeSpan.FromSeconds(seekBar.Value)));
    }

    /// <summary>
    /// While true, playback position updates leave the seek bar alone, so the thumb stays where the
    /// user holds it.
    /// </summary>
    private bool _isSeekBarDragging;

    private void seekBarThumb_DragStarted(object sender, DragStartedEventArgs e)
    {
        _isSeekBarDragging = true;
    }

    private void seekBarThumb_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        _isSeekBarDragging = false;
        _seekBarTakeFlag = true;
        // Performs exactly one seek to the thumb's final value, then clears the flag so later
        // programmatic changes are ignored.
        seekBar_ValueChanged(null, null);
        _seekBarTakeFlag = false;
    }

    private void mediaVisual_MarkInPositionChanged(object sender, EventArgs e)
    {
        // Reads the current visual instead of the sender, and reports false when nothing is
        // loaded.
        HasMarkIn = MediaVisual != null && MediaVisual.MarkInPosition != null;
    }

    private void mediaVisual_MarkOutPositionChanged(object sender, EventArgs e)
    {
        HasMarkOut = MediaVisual != null && MediaVisual.MarkOutPosition != null;
    }

    private void mediaVisual_PlaybackPositionChanged(object sender, EventArgs e)
    {
        // Skipped during a drag; otherwise the bar follows playback in seconds and returns to 0
        // when no visual exists.
        if(!_isSeekBarDragging) {
            if(MediaVisual != null)
                seekBar.Value = MediaVisual.PlaybackPosition.TotalSeconds;
            else
                seekBar.Value = 0;
        }
    }

    private void toggleMarkInButton_Click(object sender, RoutedEventArgs e)
    {
        if(MediaVisual != null) {
            // With no mark, the mark-in is set at the seek bar's position (for example, 12.5
            // becomes 00:00:12.5); with a mark already set, passing null clears it.
            MediaVisual.SetMarkIn((MediaVisual.MarkInPosition == null) ? TimeSpan.FromSeconds(seekBar.Value) : default(TimeSpan?));
        }
    }

    private void toggleMarkOutButton_Click(object sender, RoutedEventArgs e)
    {
        if(MediaVisual != null) {
            MediaVisual.SetMarkOut((MediaVisual.MarkOutPosition == null) ? TimeSpan.FromSeconds(seekBar.Value) : default(TimeSpan?));
        }
    }

    #endregion

    #endregion

    #region Methods

    private void LoadSource(string source)
    {
        // "C:\Music\Song.MP3" gives ".MP3", which becomes ".mp3" before the lookup.
        string extension = Path.GetExtension(source).ToLowerInvariant();

        MediaVisual visual = null;
        if(MediaVisual != null) {
            // Listeners are removed from the old instance while MediaVisual still refers to it;
            // after the reassignment below, that instance could not be reached here.
            MediaVisual.Stop();
            DependencyPropertyDescriptor.FromProperty(MediaVisual.MarkInPositionProperty, typeof(MediaVisual)).RemoveValueChanged(MediaVisual, mediaVisual_MarkInPositionChanged);
            DependencyPropertyDescriptor.FromProperty(MediaVisual.MarkOutPositionProperty, typeof(MediaVisual)).RemoveValueChanged(MediaVisual, mediaVisual_MarkOutPositionChanged);
            DependencyPropertyDescriptor.FromProperty(MediaVisual.PlaybackPositionProperty, typeof(MediaVisual)).RemoveValueChanged(MediaVisual, mediaVisual_PlaybackPositionChanged);
        }
        // An unknown extension leaves visual null, so the property is cleared and no listeners are
        // attached.
        if(s_mediaVisualsByExtension.ContainsKey(extension)) {
            visual = s_mediaVisualsByExtension[extension].Invoke();
        }
        // Assigned before the listeners and Open, so handlers that read MediaVisual already see
        // the new instance when opening raises changes.
        MediaVisual = visual;

        if(visual != null) {
            DependencyPropertyDescriptor.FromProperty(MediaVisual.MarkInPositionProperty, typeof(MediaVisual)).AddValueChanged(visual, mediaVisual_MarkInPositionChanged);
            DependencyPropertyDescriptor.FromProperty(MediaVisual.MarkOutPositionProperty, typeof(MediaVisual)).AddValueChanged(visual, mediaVisual_MarkOutPositionChanged);
            DependencyPropertyDescriptor.FromProperty(MediaVisual.PlaybackPositionProperty, typeof(MediaVisual)).AddValueChanged(visual, mediaVisual_PlaybackPositionChanged);
            // Opened last, after the listeners are attached, so position and mark changes during
            // opening reach this control.
            visual.Open(source);
        }
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Index is the device's position in the sequence GetVideoDevices returns.
    /// </summary>
    public class VideoDeviceInfo
    {
        public VideoDeviceInfo(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            // The "00" format pads to two digits: 5 gives "05" and 12 gives "12".
            return Index.ToString("00") + ": " + Name + ".dshow";
        }
    }

    #endregion
}
