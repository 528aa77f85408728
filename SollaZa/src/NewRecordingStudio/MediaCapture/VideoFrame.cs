/*
 * Owns one video frame's pixel bytes in unmanaged memory, along with its size and vertical-flip
 * flag. The buffer is allocated in the constructor, filled by CopyFrom, and released once by
 * Dispose or else by the finalizer.
 */
using System;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;

namespace SollaZa.NewRecordingStudio.MediaCapture
{
    public class VideoFrame : IDisposable
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = false)]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool NeedsVerticalFlip { get; private set; }
        public IntPtr Data { get; private set; }
        public int DataLength { get; private set; }
        /// <summary>
        /// Fixed at 4 and not checked against dataLength, which the caller sets to the actual byte
        /// count.
        /// </summary>
        public readonly int BytesPerPixel = 4;

        public VideoFrame(int width, int height, int dataLength, bool needsVerticalFlip)
        {
            Width = width;
            Height = height;
            DataLength = dataLength;
            NeedsVerticalFlip = needsVerticalFlip;
            Data = Marshal.AllocHGlobal(dataLength);
        }

        public void CopyFrom(IntPtr source) {
            // Copies exactly DataLength bytes, so source must hold at least that many.
            CopyMemory(Data, source, (uint)DataLength);
        }

        ~VideoFrame() {
            DoDispose(false);
        }

        public void Dispose() {
            DoDispose(true);
        }

        protected void DoDispose(bool freeManagedObjectsAlso) {
            // Setting Data back to zero makes repeated disposal do nothing.
            if (Data != System.IntPtr.Zero) {
                Marshal.FreeHGlobal(Data);
                Data = System.IntPtr.Zero;
            }
        }
    }
}
