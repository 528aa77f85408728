/*
 * Reads one pixel from a raw frame buffer as a WPF colour, treating rows as packed with no padding
 * and each pixel's first three bytes as blue, green, red.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using SollaZa.NewRecordingStudio.MediaCapture;

namespace SollaZa.NewRecordingStudio {
    public static class VideoBufferHelpers {
        public static Color GetPixel(VideoFrame frame, int x, int y) {
            if (x < 0 || x >= frame.Width) {
                throw new ArgumentException("x coordinate is out of range");
            }
            if (y < 0 || y >= frame.Height) {
                throw new ArgumentException("y coordinate is out of range");
            }
            if (frame.NeedsVerticalFlip) {
                // The image is stored upside down, so we reverse the row.
                y = frame.Height - 1 - y;
            }
            // For a frame 4 pixels wide at 3 bytes per pixel, pixel (2, 1) starts at byte
            // (1*4+2)*3 = 18.
            int position = (y * frame.Width + x) * frame.BytesPerPixel;
            byte b = Marshal.ReadByte(frame.Data, position);
            byte g = Marshal.ReadByte(frame.Data, position + 1);
            byte r = Marshal.ReadByte(frame.Data, position + 2);
            return Color.FromRgb(r, g, b);
        }
    }
}
