/*
 * Adds one reference to a COM object's runtime callable wrapper, written as an extension method on
 * any object.
 */
using System;
using System.Runtime.InteropServices;

namespace MediaSources.Utils
{
    internal static class ComHelpers
    {
        // https://social.msdn.microsoft.com/Forums/vstudio/en-US/617eeacd-1e2a-47c2-999f-28e564ce6a21/raw-com-interface-garbage-collection-issue?forum=csharpgeneral
        public static T AddRcwRef<T>(this T t)
        {
            // GetObjectForIUnknown returns the existing wrapper for this IUnknown and raises its
            // count, so one more ReleaseComObject is needed. The temporary native reference is
            // released in finally.
            IntPtr pUnk = Marshal.GetIUnknownForObject(t);
            try
            {
                return (T)Marshal.GetObjectForIUnknown(pUnk);
            }
            finally
            {
                Marshal.Release(pUnk);
            }
        }
    }
}
