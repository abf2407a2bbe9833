/*
 * Playback states; Uninitialized, value zero, is the default.
 */
namespace vsmPanel.Presentation.Controls.Media
{
    public enum MediaPlaybackState { Uninitialized, Stopped, Playing, Paused, Error };
}
