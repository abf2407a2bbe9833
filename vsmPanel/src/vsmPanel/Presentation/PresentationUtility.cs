/*
 * Small WPF helpers: a WinForms folder browser owned by a WPF window, a millisecond Duration
 * factory, a rectangle move that keeps its size, and a debug visibility that is always Collapsed.
 */
using System.Windows;
using System.Windows.Forms; // for folder browser dialog
using System.Windows.Interop; // for HwndSource
using vsmPanel.Lib;
using vsmPanel.Presentation.WindowsForms;

namespace vsmPanel.Presentation
{
	static class PresentationUtility
	{
		public static string BrowseForFolder(Window owner, string initialFolder, bool isNewFolderEnabled)
		{
			using (FolderBrowserDialog browserDialog = new FolderBrowserDialog())
			{
				HwndSource hwndSource = PresentationSource.FromVisual(owner) as HwndSource;

				browserDialog.SelectedPath = initialFolder;
				browserDialog.ShowNewFolderButton = isNewFolderEnabled;

				// The dialog is parented to the window's Win32 handle; the chosen path returns
				// only on OK, otherwise null.
				return browserDialog.ShowDialog(new Win32Window(hwndSource.Handle)) == DialogResult.OK ? browserDialog.SelectedPath : null;
			}
		}
		public static Duration Duration(double milliseconds)
		{
			return new Duration(System.TimeSpan.FromMilliseconds(milliseconds));
		}

		public static Rect MoveRect(Rect rect, Point location)
		{
			return new Rect(location, rect.Size);
		}

		public static Visibility VisibilityForDebug
		{
			get
			{
				return Visibility.Collapsed;
			}
		}
	}
}
