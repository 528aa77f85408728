/*
 * Holds one captured audio block in unmanaged memory, together with its sample rate, sample width
 * and channel count, and works out its play time from these. Memory is allocated in the
 * constructor, filled by CopyFrom, and released once by Dispose or else by the finalizer.
 */
using System.Runtime.InteropServices;

namespace SollaZa.NewRecordingStudio.MediaCapture
{
    public class AudioBuffer : System.IDisposable
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = false)]
        private static extern void CopyMemory(System.IntPtr Destination, System.IntPtr Source, uint Length);

		public int SamplesPerSecond { get; private set; }
		public int BitsPerSample { get; private set; }
		public int NumChannels { get; private set; }
		public System.IntPtr Data { get; private set; }
		public int DataLength { get; private set; }

        public AudioBuffer(int samplesPerSecond, int bitsPerSample, int numChannels, int dataLength) {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = bitsPerSample;
            NumChannels = numChannels;
            DataLength = dataLength;
            Data = Marshal.AllocHGlobal(dataLength);
        }

        /// <summary>
        /// Copies exactly DataLength bytes, so source must point to at least that many.
        /// </summary>
        public void CopyFrom(System.IntPtr source) {
            CopyMemory(Data, source, (uint)DataLength);
        }

        ~AudioBuffer() {
            DoDispose(false);
        }

        public void Dispose() {
            DoDispose(true);
        }

        protected void DoDispose(bool freeManagedObjectsAlso) {
            // Setting Data back to zero makes a second Dispose, or the finalizer running after
            // Dispose, do nothing.
            if (Data != System.IntPtr.Zero) {
                Marshal.FreeHGlobal(Data);
                Data = System.IntPtr.Zero;
            }
        }
    }

    public static class AudioBufferExtensions {
        public static System.TimeSpan GetDuration(this AudioBuffer buffer)
		{
			// numSamples counts per-channel sample frames. For example, 17640 bytes of 16-bit
			// stereo at 44100 Hz gives 17640*8/16/2 = 4410 frames, and 4410*10,000,000/44100 =
			// 1,000,000 ticks, which is 100 ms.
			int numSamples = buffer.DataLength * 8 / buffer.BitsPerSample / buffer.NumChannels;
            long ticks = numSamples * 10L * 1000L * 1000L / buffer.SamplesPerSecond;
            return System.TimeSpan.FromTicks(ticks);
        }
    }
}
