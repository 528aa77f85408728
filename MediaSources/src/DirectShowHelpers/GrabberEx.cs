/*
 * Imports a native sample-grabber factory and its callback setter, used to create the video
 * grabber filter as a raw COM pointer.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace MediaSources.DirectShowHelpers
{
    // Wrap native API in C#.
    static class GrabberEx
    {
        /// <summary>
        /// Returns an unmanaged COM pointer that the caller must release; hr reports creation
        /// failure.
        /// </summary>
        [DllImport("GrabberEx.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateSampleGrabberEx(out int hr);

        [DllImport("GrabberEx.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GrabberExSetCallback(IntPtr grabberEx,
            GrabberExCallback callback);
    }

    /// <summary>
    /// Native code calls this for each sample. The delegate must stay reachable while the grabber
    /// can still call it.
    /// </summary>
    delegate int GrabberExCallback(IMediaSample sample, AMMediaType mediaType);
}
