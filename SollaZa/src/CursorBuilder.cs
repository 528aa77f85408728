using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32.SafeHandles;

namespace SollaZa
{
    /// <summary>
    /// Turns a bitmap, alpha included, into a mouse cursor with its hotspot at the top left.
    /// </summary>
    public static class CursorBuilder
    {
        [StructLayout(LayoutKind.Sequential)]
        struct IconInfo
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [DllImport("user32.dll")]
        static extern bool GetIconInfo(IntPtr hIcon, out IconInfo info);

        [DllImport("user32.dll")]
        static extern IntPtr CreateIconIndirect(ref IconInfo info);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        static extern bool DestroyCursor(IntPtr hCursor);

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        class CursorHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public CursorHandle(IntPtr handle) : base(true)
            {
                SetHandle(handle);
            }

            protected override bool ReleaseHandle()
            {
                return DestroyCursor(handle);
            }
        }

        public static Cursor FromBitmap(Bitmap bmp)
        {
            IntPtr icon = bmp.GetHicon();
            IconInfo info;
            GetIconInfo(icon, out info);
            DestroyIcon(icon);

            info.fIcon = false;
            info.xHotspot = 0;
            info.yHotspot = 0;
            IntPtr cursor = CreateIconIndirect(ref info);
            DeleteObject(info.hbmMask);
            DeleteObject(info.hbmColor);

            return CursorInteropHelper.Create(new CursorHandle(cursor));
        }
    }
}
