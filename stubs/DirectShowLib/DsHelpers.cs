// Stand-in for DirectShowLib's DsError and DsUtils helpers.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mt)
        {
            if (mt.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mt.formatPtr);
                mt.formatPtr = IntPtr.Zero;
            }
        }
    }
}
