/*
 * Abstract WPF control that defines the surface media players share. It holds read-only dependency
 * properties for source, position, marks, state, length, loop mode, error text and capability
 * flags, and only derived classes can set them. Subclasses implement Open, Play, Pause, Stop and
 * Seek and keep these properties current, as LocalUriMediaVisual does. SetMarkIn, SetMarkOut and
 * SetLoopMode only record values; the subclass applies them during playback. SeekToMarkIn ties the
 * mark-in point to Seek.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace vsmPanel.Presentation.Controls.Media
{
    public abstract class MediaVisual : Control
    {
        #region Dependency properties

        /// <summary>
        /// Each property is registered read-only. Bindings can observe it, but only code holding
        /// the private key, through the protected setter, can change it.
        /// </summary>
        private static readonly DependencyPropertyKey OpenedSourcePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(OpenedSource), typeof(string), typeof(MediaVisual), new FrameworkPropertyMetadata(null));
        public static DependencyProperty OpenedSourceProperty = OpenedSourcePropertyKey.DependencyProperty;
        public string OpenedSource
        {
            get { return (string)GetValue(OpenedSourceProperty); }
            protected set { SetValue(OpenedSourcePropertyKey, value); }
        }

        /// <summary>
        /// Play-head position as published by the subclass. It can lag the real position;
        /// LocalUriMediaVisual updates it only after moves of at least 100 ms.
        /// </summary>
        private static readonly DependencyPropertyKey PlaybackPositionPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(PlaybackPosition), typeof(TimeSpan), typeof(MediaVisual), new FrameworkPropertyMetadata(TimeSpan.Zero));
        public static readonly DependencyProperty PlaybackPositionProperty = PlaybackPositionPropertyKey.DependencyProperty;
        public TimeSpan PlaybackPosition
        {
            get { return (TimeSpan)GetValue(PlaybackPositionProperty); }
            protected set { SetValue(PlaybackPositionPropertyKey, value); }
        }

        /// <summary>
        /// Null means there is no mark-in point, and SeekToMarkIn then uses zero.
        /// </summary>
        private static readonly DependencyPropertyKey MarkInPositionPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(MarkInPosition), typeof(TimeSpan?), typeof(MediaVisual), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty MarkInPositionProperty = MarkInPositionPropertyKey.DependencyProperty;
        public TimeSpan? MarkInPosition
        {
            get { return (TimeSpan?)GetValue(MarkInPositionProperty); }
            protected set { SetValue(MarkInPositionPropertyKey, value); }
        }

        /// <summary>
        /// In LocalUriMediaVisual, null means no mark-out check is made while playing.
        /// </summary>
        private static readonly DependencyPropertyKey MarkOutPositionPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(MarkOutPosition), typeof(TimeSpan?), typeof(MediaVisual), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty MarkOutPositionProperty = MarkOutPositionPropertyKey.DependencyProperty;
        public TimeSpan? MarkOutPosition
        {
            get { return (TimeSpan?)GetValue(MarkOutPositionProperty); }
            protected set { SetValue(MarkOutPositionPropertyKey, value); }
        }

        /// <summary>
        /// Stays Uninitialized until a subclass changes it.
        /// </summary>
        private static readonly DependencyPropertyKey PlaybackStatePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(PlaybackState), typeof(MediaPlaybackState), typeof(MediaVisual), new FrameworkPropertyMetadata(MediaPlaybackState.Uninitialized));
        public static readonly DependencyProperty PlaybackStateProperty = PlaybackStatePropertyKey.DependencyProperty;
        public MediaPlaybackState PlaybackState
        {
            get { return (MediaPlaybackState)GetValue(PlaybackStateProperty); }
            protected set { SetValue(PlaybackStatePropertyKey, value); }
        }

        /// <summary>
        /// No default value is given, so the TimeSpan default of zero applies until media is
        /// opened.
        /// </summary>
        private static readonly DependencyPropertyKey MediaLengthPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(MediaLength), typeof(TimeSpan), typeof(MediaVisual), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty MediaLengthProperty = MediaLengthPropertyKey.DependencyProperty;
        public TimeSpan MediaLength
        {
            get { return (TimeSpan)GetValue(MediaLengthProperty); }
            protected set { SetValue(MediaLengthPropertyKey, value); }
        }

        /// <summary>
        /// Changed only through SetLoopMode or a subclass; it defaults to false.
        /// </summary>
        private static readonly DependencyPropertyKey IsLoopEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsLoopEnabled), typeof(bool), typeof(MediaVisual), new FrameworkPropertyMetadata());
        public static readonly DependencyProperty IsLoopEnabledProperty = IsLoopEnabledPropertyKey.DependencyProperty;
        public bool IsLoopEnabled
        {
            get { return (bool)GetValue(IsLoopEnabledProperty); }
            protected set { SetValue(IsLoopEnabledPropertyKey, value); }
        }

        /// <summary>
        /// Stays null until a subclass records an error.
        /// </summary>
        private static readonly DependencyPropertyKey LastErrorMessagePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(LastErrorMessage), typeof(string), typeof(MediaVisual), new FrameworkPropertyMetadata(null));
        public static DependencyProperty LastErrorMessageProperty = LastErrorMessagePropertyKey.DependencyProperty;
        public string LastErrorMessage
        {
            get { return (string)GetValue(LastErrorMessageProperty); }
            protected set { SetValue(LastErrorMessagePropertyKey, value); }
        }

        /// <summary>
        /// CanSeek and CanStop default to true; only subclasses can change them.
        /// </summary>
        private static readonly DependencyPropertyKey CanSeekPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CanSeek), typeof(bool), typeof(MediaVisual), new FrameworkPropertyMetadata(true));
        public static DependencyProperty CanSeekProperty = CanSeekPropertyKey.DependencyProperty;
        public bool CanSeek
        {
            get { return (bool)GetValue(CanSeekProperty); }
            protected set { SetValue(CanSeekPropertyKey, value); }
        }

        private static readonly DependencyPropertyKey CanStopPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CanStop), typeof(bool), typeof(MediaVisual), new FrameworkPropertyMetadata(true));
        public static DependencyProperty CanStopProperty = CanStopPropertyKey.DependencyProperty;
        public bool CanStop
        {
            get { return (bool)GetValue(CanStopProperty); }
            protected set { SetValue(CanStopPropertyKey, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The source string is passed on as given; LocalUriMediaVisual requires an absolute URI.
        /// </summary>
        public abstract void Open(string source);

        /// <summary>
        /// In the shown subclass, Play, Pause and Stop also set PlaybackState.
        /// </summary>
        public abstract void Play();

        public abstract void Pause();

        public abstract void Stop();

        /// <summary>
        /// Seek moves only the play head; PlaybackPosition is updated later by the subclass's own
        /// polling.
        /// </summary>
        public abstract void Seek(TimeSpan position);

        /// <summary>
        /// A mark takes effect only through the subclass; setting it does not move the play head.
        /// </summary>
        public virtual void SetMarkIn(TimeSpan? position)
        {
            MarkInPosition = position;
        }

        public virtual void SetMarkOut(TimeSpan? position)
        {
            MarkOutPosition = position;
        }

        public virtual void SetLoopMode(bool isEnabled)
        {
            IsLoopEnabled = isEnabled;
        }

        /// <summary>
        /// Used by Play after a stop, by Stop itself and by looping. It falls back to zero when no
        /// mark-in is set, so a null MarkInPosition seeks to 00:00:00.
        /// </summary>
        protected virtual void SeekToMarkIn()
        {
            Seek(MarkInPosition.HasValue ? MarkInPosition.Value : TimeSpan.Zero);
        }

        #endregion

        #region constructor

        /// <summary>
        /// Lets a theme style keyed on MediaVisual supply the default template.
        /// </summary>
        static MediaVisual()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MediaVisual), new FrameworkPropertyMetadata(typeof(MediaVisual)));
        }

        #endregion
    }
}
