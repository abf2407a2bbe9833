/*
 * Shows alarm report history in a window whose title bar has no minimize or maximize buttons. The
 * constructor hands the panel context to the embedded report list. Once the native window exists,
 * its Win32 style is read and written back with those two button flags cleared.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Lanrotor.Common.Validation;
using vsmPanel.Presentation.State;

namespace vsmPanel.Presentation.Dialogs
{
    /// <summary>
    /// Dialog displaying list of alarm reports
    /// </summary>
    public partial class AlarmReportsHistoryDialog : Window
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to select the window's style value.
        /// </summary>
        private const int GWL_STYLE = -16;

        private const int WS_MAXIMIZEBOX = 0x10000;

        private const int WS_MINIMIZEBOX = 0x20000;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        /// <inheritdoc/>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // This comes after the base call because the native handle only exists once the source
            // is initialized.
            AlarmReportsHistoryDialog.HideMinimizeAndMaximizeButtons(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmReportsHistoryDialog"/> class.
        /// </summary>
        /// <param name="panelContext">Current panel context instance</param>
        public AlarmReportsHistoryDialog(PanelContext panelContext)
        {
            Contract.ArgumentNotNull(panelContext, nameof(panelContext));

            this.InitializeComponent();
            this.reportingList.PanelContext = panelContext;
        }

        /// <summary>
        /// Hides the minimize and maximize buttons.
        /// </summary>
        /// <param name="window">the window</param>
        private static void HideMinimizeAndMaximizeButtons(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            // Masking with both complements clears only the two button bits and keeps every other
            // style flag as read.
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
        }
    }
}
