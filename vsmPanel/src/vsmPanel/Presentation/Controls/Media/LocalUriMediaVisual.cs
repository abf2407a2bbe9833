/*
 * Plays a media file through a templated WPF MediaElement and keeps the base class's playback
 * properties in sync. Open sets the source at once, or stores it for OnLoaded when the element is
 * not loaded yet. OnApplyTemplate finds PART_MediaElement and switches it to manual control. A
 * precision timer polls the element position, publishing PlaybackPosition on moves of 100 ms or
 * more and enforcing the mark-out point. The MediaOpened, MediaEnded and MediaFailed handlers set
 * length, state and error text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using vsmPanel.Lib.Extensions;

namespace vsmPanel.Presentation.Controls.Media
{
    [TemplatePart(Name = "PART_MediaElement", Type = typeof(MediaElement))]
    public class LocalUriMediaVisual : MediaVisual
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to true until MediaOpened reports whether the opened media has video.
        /// </summary>
        private static readonly DependencyPropertyKey HasVideoSourcePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(HasVideoSource), typeof(bool), typeof(LocalUriMediaVisual), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty HasVideoSourceProperty = HasVideoSourcePropertyKey.DependencyProperty;
        public bool HasVideoSource
        {
            get { return (bool)GetValue(HasVideoSourceProperty); }
            private set { SetValue(HasVideoSourcePropertyKey, value); }
        }

        #endregion

        #region Field

        private PrecisionTimerTick _timer;
        private MediaElement _mediaElement;
        /// <summary>
        /// Holds the source that Open stored while the element was not loaded; OnLoaded applies it
        /// and then clears it.
        /// </summary>
        private Uri _sourceToOpen;
        #endregion

        #region Constructors

        static LocalUriMediaVisual()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LocalUriMediaVisual), new FrameworkPropertyMetadata(typeof(LocalUriMediaVisual)));
        }

        public LocalUriMediaVisual()
        {
            _timer = new PrecisionTimerTick(this, timer_Tick);
            Loaded += OnLoaded;
        }
        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The old element is unhooked first, so a re-applied template does not leave handlers
            // on the previous element.
            if (_mediaElement != null)
            {
                _mediaElement.MediaOpened -= mediaElement_MediaOpened;
                _mediaElement.MediaEnded -= mediaElement_MediaEnded;
                _mediaElement.MediaFailed -= mediaElement_MediaFailed;
            }

            _mediaElement = GetTemplateChild("PART_MediaElement") as MediaElement;

            if (_mediaElement != null)
            {
                // Manual lets the Play, Pause and Stop calls drive the element instead of having
                // it start on load.
                _mediaElement.LoadedBehavior = MediaState.Manual;
                _mediaElement.MediaOpened += mediaElement_MediaOpened;
                _mediaElement.MediaEnded += mediaElement_MediaEnded;
                _mediaElement.MediaFailed += mediaElement_MediaFailed;
            }
        }
        #endregion

        /// <summary>
        /// Starts the playback that Open deferred. The stored URI is cleared so a later Loaded
        /// event does not reopen it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_sourceToOpen != null && _mediaElement != null)
            {
                _mediaElement.Source = _sourceToOpen;
                _mediaElement.Play();
                _sourceToOpen = null;
            }
        }

        public override void Open(string source)
        {
            // Position is reset and OpenedSource is updated before the element is touched. The
            // string must be an absolute URI or the Uri constructor throws.
            PlaybackPosition = TimeSpan.Zero;
            OpenedSource = source;

            if (_mediaElement != null && _mediaElement.IsLoaded)
            {
                _mediaElement.Source = new Uri(source, UriKind.Absolute);
                _mediaElement.Play();

            }
            else
            {
                _sourceToOpen = new Uri(source, UriKind.Absolute);
            }
        }

        /// <summary>
        /// After Stop, the play head returns to the mark-in point, or to zero, before playback
        /// resumes.
        /// </summary>
        public override void Play()
        {
            if (PlaybackState == MediaPlaybackState.Stopped)
                SeekToMarkIn();

            PlaybackState = MediaPlaybackState.Playing;
            _mediaElement.IfNotNull(obj => obj.Play());
        }

        public override void Pause()
        {
            PlaybackState = MediaPlaybackState.Paused;
            _mediaElement.IfNotNull(obj => obj.Pause());
        }

        public override void Stop()
        {
            PlaybackState = MediaPlaybackState.Stopped;
            _mediaElement.IfNotNull(obj => obj.Stop());
            SeekToMarkIn();
        }

        public override void Seek(TimeSpan position)
        {
            // The position is not clamped to the mark range or the media length here.
            _mediaElement.IfNotNull(obj => obj.Position = position);
        }

        #region Timer

        private void timer_Tick(object sender, EventArgs e)
        {

            if (_mediaElement == null)
                return;

            var playbackPos = _mediaElement.Position;

            // The 100 ms threshold limits change notifications. For example, a move from 1.00 s to
            // 1.05 s is not published, but a move to 1.10 s is.
            if (Math.Abs((playbackPos - PlaybackPosition).TotalMilliseconds) >= 100)
                PlaybackPosition = playbackPos;

            if (MarkOutPosition.HasValue)
            {
                // This applies only while Playing, so a paused play head past the mark-out point
                // is left alone. With looping on, playback jumps back to mark-in and keeps
                // playing.
                if (playbackPos >= MarkOutPosition.Value && PlaybackState == MediaPlaybackState.Playing)
                {
                    if (IsLoopEnabled)
                        SeekToMarkIn();
                    else
                        Stop();
                }
            }
        }
        #endregion

        #region MediaElement callbacks

        private void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            PlaybackState = MediaPlaybackState.Error;
            // ErrorException can be null, in which case LastErrorMessage is null.
            LastErrorMessage = e.ErrorException != null ? e.ErrorException.Message : null;
        }

        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Looping here restarts from mark-in even when no mark-out point is set.
            if (IsLoopEnabled)
            {
                SeekToMarkIn();
                _mediaElement.Play();
            }
            else
            {
                PlaybackState = MediaPlaybackState.Stopped;
            }
        }

        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            var duration = _mediaElement.NaturalDuration;
            // NaturalDuration has no time span for some sources; the length then reads as zero.
            MediaLength = duration.HasTimeSpan ? duration.TimeSpan : TimeSpan.Zero;
            PlaybackPosition = TimeSpan.Zero;
            PlaybackState = MediaPlaybackState.Playing;
            HasVideoSource = _mediaElement.HasVideo;
        }

        #endregion


    }
}
