/*
 * Shows the wait cursor across the application until the dispatcher goes idle. Show sets the
 * override cursor and starts a zero-interval timer at ApplicationIdle priority. The timer ticks
 * only after pending higher-priority work is done, then clears the cursor and stops itself. A
 * repeated call while busy returns early, so only one timer runs at a time.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace vsmPanel.Presentation.Controls;

internal static class WaitCursor
{
    static bool s_isBusy;

    public static void Show(Dispatcher dispatcher) => Set(true, dispatcher);

    static void Set(bool isBusy, Dispatcher? dispatcher = null)
    {
        if (isBusy == s_isBusy)
            return;

        s_isBusy = isBusy;
        Mouse.OverrideCursor = s_isBusy ? Cursors.Wait : null;

        if (s_isBusy)
        {
            new DispatcherTimer(
                TimeSpan.FromSeconds(0),
                DispatcherPriority.ApplicationIdle,
                (sender, _) =>
                {
                    if ((sender as DispatcherTimer) is not {} timer)
                        return;

                    Set(false);
                    timer.Stop();
                },
                dispatcher);
        }
    }
}
