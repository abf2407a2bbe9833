using System;

namespace vsmPanel.Lib.Interop
{
    public static class Constants
    {
        /// <summary>
        /// Generic Invalid Handle Value
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// Determine if a handle is invalid, this is the proper way to do this.
        /// </summary>
        /// <param name="hHandle">handle to check</param>
        /// <returns>Whether the handle is invalid</returns>
        public static bool IsInvalidHandle(IntPtr hHandle)
        {
            // Win32 functions signal failure with either a null handle or INVALID_HANDLE_VALUE
            // (-1), depending on the function, so both values count as invalid.
            return IntPtr.Zero == hHandle || INVALID_HANDLE_VALUE == hHandle;
        }
    }
}
