/*
 * Managed layout of the Win32 device-interface broadcast header, with the interface name stored
 * inline as a fixed 255-character string.
 */
using System;
using System.Runtime.InteropServices;

namespace MediaSources.Win32
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct DEV_BROADCAST_DEVICEINTERFACE
    {
        public int dbcc_size;
        public int dbcc_devicetype;
        public int dbcc_reserved;

        public Guid dbcc_classguid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string dbcc_name;
    }
}
