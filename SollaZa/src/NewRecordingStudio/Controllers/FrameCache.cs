using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SollaZa.NewRecordingStudio.MediaCapture;

namespace SollaZa.NewRecordingStudio.Controllers
{
	/// <summary>
	/// A cached live frame used to display the output of the cameras - saves
	/// recreating the WritableBitmap at framerate
	/// </summary>
	public class FrameCache
	{
		WriteableBitmap liveFrameCache;
		
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = false)]
		static extern void CopyMemory(System.IntPtr Destination, System.IntPtr Source, uint Length);
		
		/// <summary>
		/// Copy the passed image into the internal writable bitmap.
		/// </summary>
		public WriteableBitmap CopyFrame (VideoFrame frame)
		{
			// Create or resize the cached bitmap
			if (liveFrameCache == null ||
			    liveFrameCache.PixelWidth != frame.Width || 
			    liveFrameCache.PixelHeight != frame.Height) {
				// The bitmap is recreated only when the size changes, so equal-sized frames reuse
				// it.
				liveFrameCache = new WriteableBitmap(frame.Width, frame.Height, 96, 96, PixelFormats.Bgr24, null);
			}
			
			// copy the bitmap data into the source, and show!
			liveFrameCache.Lock();
			// The frame data must be tightly packed Bgr24; each row goes to the start of its
			// padded back buffer row, because the copy has no bounds check.
			int rowLength = frame.Width * 3;
			for (int y = 0; y < frame.Height; y++)
				CopyMemory(liveFrameCache.BackBuffer + y * liveFrameCache.BackBufferStride, frame.Data + y * rowLength, (uint)rowLength);
			// The whole image is marked dirty so WPF redraws all of it.
			liveFrameCache.AddDirtyRect(new System.Windows.Int32Rect(
				0, 0, liveFrameCache.PixelWidth, liveFrameCache.PixelHeight));
			liveFrameCache.Unlock();
			
			return liveFrameCache;
		}
	}
}
