/*
 * Makes a WPF window's background transparent and extends the desktop window frame into its client
 * area through the Desktop Window Manager API. IsAeroPresent requires Windows NT version 6 or
 * later and then asks DWM whether composition is on. ExtendGlass runs only when that check passes.
 * It makes the window and its HWND composition target transparent and hands the margins to
 * DwmExtendFrameIntoClientArea. Both members turn any exception into a false result, so callers
 * never see an error.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace vsmPanel.Presentation;

internal class AeroGlassHelper
{
   #region Types

   /// <summary>
   /// Passed by reference to native code, so the four ints must stay in this order and type: left,
   /// right, top and bottom widths.
   /// </summary>
   private struct MARGINS
   {
      #region Constructor

      public MARGINS(Thickness thickness)
      {
            // The cast truncates toward zero, so a Thickness of 5.7 becomes 5 and -1 stays -1.
            Left = (int)thickness.Left;
            Right = (int)thickness.Right;
            Top = (int)thickness.Top;
            Bottom = (int)thickness.Bottom;
        }

      #endregion // Constructor

      public int Left;
      public int Right;
      public int Top;
      public int Bottom;
   }

   #endregion // Types

   #region Properties

   public static bool IsAeroPresent
   {
      get
      {
         // dwmapi.dll exists only from NT 6 on, so older systems return false without calling into
         // it; any failure inside the call is also swallowed.
         if ((Environment.OSVersion.Platform == PlatformID.Win32NT) &&
             (Environment.OSVersion.Version.Major >= 6))
         {
            try
            {
               return DwmIsCompositionEnabled();
            }
            catch {}
         }

         return false;
      }
   }

   #endregion // Properties

   #region Methods (extern)

   /// <summary>
   /// With PreserveSig false, a failing HRESULT is thrown as an exception, which ExtendGlass
   /// catches.
   /// </summary>
   [DllImport("dwmapi.dll", EntryPoint = "DwmExtendFrameIntoClientArea", PreserveSig = false)]
   static extern void DwmExtendFrameIntoClientArea(nint hwnd,
                                                   ref MARGINS margins);

   /// <summary>
   /// With PreserveSig false, the native BOOL out parameter becomes this method's return value.
   /// </summary>
   [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
   static extern bool DwmIsCompositionEnabled();

   public static bool ExtendGlass(Window window,
                                  Thickness? margins)
   {
            if (IsAeroPresent)
            {
                try
                {
                    // transparent background
                    window.Background = Brushes.Transparent;

                    // MainWindow calls this from its Loaded handler, after the window's HWND has
                    // been created.
                    nint windowHandle = new WindowInteropHelper(window).Handle;

                    // get source and transparent background
                    HwndSource src = HwndSource.FromHwnd(windowHandle);
                    src.CompositionTarget.BackgroundColor = Colors.Transparent;

                    // channel frame
                    MARGINS _margins = new MARGINS((margins != null) ? margins.Value : new Thickness(-1));

                    // A null margin becomes Thickness(-1), and negative DWM margins spread the
                    // frame over the whole client area.
                    DwmExtendFrameIntoClientArea(windowHandle,
                                                 ref _margins);
                    return true;
                }
                catch (Exception) {}
            }

            return false;
   }

   #endregion // Methods (extern)
}
