using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace cellAnalyst
{
    /// <summary>
    /// Mouse.GetPosition is not updated while DoDragDrop runs, so during a drag the pointer is
    /// read from the cursor's screen position instead.
    /// </summary>
    public static class MouseUtilities
    {
        #region Win32

        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out Win32Point point);

        #endregion

        /// <summary>
        /// The pointer's position relative to relativeTo, in its device-independent units.
        /// </summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse;
            GetCursorPos(out mouse);
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
    }
}
