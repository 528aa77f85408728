using SollaZa.NewRecordingStudio.MediaCapture;
using System;
using System.Runtime.InteropServices;

namespace SollaZa.NewRecordingStudio
{
    public static class AudioBufferProcessing
    {
        /// <summary>
        /// Returns the peak absolute level, from 0 to 1, of 16-bit little-endian samples. Any other
        /// bit depth returns 0.
        /// </summary>
        public static double MaxSample(AudioBuffer buffer)
        {
            double maxVal = 0;
            if (buffer.BitsPerSample == 16)
            {
                for (int i = 0; i < buffer.DataLength; i += 2)
                {
                    short value = (short)((Marshal.ReadByte(buffer.Data, i + 1) << 8) | Marshal.ReadByte(buffer.Data, i));
                    // Dividing by 32768 maps -32768 to exactly 1.0 and 32767 to just under 1.0.
                    float f = value / 32768f;
                    maxVal = Math.Max(maxVal, Math.Abs(f));
                }
            }
            return maxVal;
        }
    }
}
