using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace vsmPanel.Presentation.Controls.Media;

/// <summary>
/// The template must contain an Image with this name, or frames are never shown.
/// </summary>
[TemplatePart(Name = "PART_VideoImage", Type = typeof(Image))]
public class DirectShowMediaVisual : MediaVisual
{
    #region VideoCapture callback

    /// <summary>
    /// Copies raw frame bytes straight into the bitmap back buffer; the length is not checked
    /// against the buffer.
    /// </summary>
    [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
    static extern void CopyMemory(nint pDestination, nint pSource, int nLength);

    #endregion VideoCapture callback

    #region Private fields

    /// <summary>
    ///     Reference to video playback surface
    /// </summary>
    private WriteableBitmap _surface;

    /// <summary>
    ///     Reference to DirectShow video capture class
    /// </summary>
    private VideoCapture _videoCapture;

    /// <summary>
    ///     Reference to video image
    /// </summary>
    private Image _videoImage;

    #endregion Private fields

    #region Class construction

    /// <summary>
    ///     Class constructor
    /// </summary>
    static DirectShowMediaVisual()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DirectShowMediaVisual),
            new FrameworkPropertyMetadata(typeof(DirectShowMediaVisual)));
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    public DirectShowMediaVisual()
    {
        CanSeek = false;
        CanStop = false;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    #endregion Class construction

    #region Base class overloads

    /// <summary>
    ///     Opens video source
    /// </summary>
    /// <param name="source">Source to open</param>
    public override void Open(string source)
    {
        if (_videoCapture != null)
            _videoCapture.Dispose();
        _videoCapture = null;

        try
        {
            // Only the part before the first colon is used, as the capture device index. A
            // non-numeric part throws and is reported as an error state.
            var data = source.Split(':');
            if (data.Length > 0)
            {
                var index = int.Parse(data[0]);
                _videoCapture = new VideoCapture(index);

                // The surface is Bgr24 at the capture size, so every frame the callback copies
                // must use that same layout and size.
                _surface = new WriteableBitmap(_videoCapture.VideoWidth, _videoCapture.VideoHeight, 96, 96,
                    PixelFormats.Bgr24, null);

                // Without an applied template the source is opened but not played. OnLoaded starts
                // it later.
                if (_videoImage != null)
                {
                    _videoImage.Source = _surface;

                    Play();
                    OpenedSource = source;
                }
            }
        }
        catch (Exception ex)
        {
            PlaybackState = MediaPlaybackState.Error;
            LastErrorMessage = ex.Message;
        }
    }

    /// <summary>
    ///     Plays the visual media playback
    /// </summary>
    public override void Play()
    {
        if (_videoCapture != null)
        {
            _videoCapture.Start(VideoCaptureCallback);
            PlaybackState = MediaPlaybackState.Playing;
        }
    }

    /// <summary>
    ///     Pauses the visual media playback
    /// </summary>
    public override void Pause()
    {
        if (_videoCapture != null)
        {
            // Pause the DirectShow playback
            _videoCapture.Pause();
            // Update PlaybackState property
            PlaybackState = MediaPlaybackState.Paused;
        }
    }

    /// <summary>
    ///     Stops the visual media playback
    /// </summary>
    public override void Stop()
    {
    }

    /// <summary>
    ///     Seeks the media to the specified position
    /// </summary>
    /// <param name="position">Position to seek</param>
    public override void Seek(TimeSpan position)
    {
    }

    /// <summary>
    ///     Called when template is applied
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Get template part object
        _videoImage = GetTemplateChild("PART_VideoImage") as Image;
    }

    #endregion Base class overloads

    #region Events handlers

    /// <summary>
    ///     Called when control is loaded
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_videoCapture != null && PlaybackState != MediaPlaybackState.Playing)
            if (_videoImage != null)
            {
                _videoImage.Source = _surface;


                Play();
            }
    }

    /// <summary>
    ///     Called when control is unloaded
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // The capture is disposed on unload, so a reloaded control needs Open to be called again.
        PlaybackState = MediaPlaybackState.Stopped;

        if (_videoImage != null)
            _videoImage.Source = null;

        if (_videoCapture != null)
        {
            _videoCapture.Pause();
            _videoCapture.Dispose();
        }

        OpenedSource = string.Empty;
        _videoCapture = null;
    }

    /// <summary>
    ///     Called by VideoCapture class when new frame received
    /// </summary>
    private void VideoCaptureCallback(nint pBuffer, int bufferLength)
    {
        // Frames arrive on a capture thread, and the bitmap may only be written on the UI thread,
        // so off-thread calls are re-posted there.
        if (Dispatcher.CheckAccess())
        {
            if (PlaybackState == MediaPlaybackState.Playing)
            {
                _surface.Lock();
                CopyMemory(_surface.BackBuffer, pBuffer, bufferLength);
                _surface.AddDirtyRect(new Int32Rect(0, 0, _videoCapture.VideoWidth, _videoCapture.VideoHeight));
                _surface.Unlock();
            }
        }
        else
        {
            // The buffer pointer is used later on the UI thread, so it must still be valid when
            // that queued call runs.
            Dispatcher.BeginInvoke(new Action<nint, int>(VideoCaptureCallback),
                System.Windows.Threading.DispatcherPriority.Render, pBuffer, bufferLength);
        }
    }

    #endregion Events handlers
}
