using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using MediaSources;

namespace SollaZa.NewRecordingStudio.MediaCapture
{
	/// <summary>
	/// Copies capture buffers into unmanaged memory owned by the frame or audio block, so the data
	/// outlives the source's WithData callback.
	/// </summary>
	static class BufferBuilders
	{
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = false)]
		static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
		
		public static VideoFrame MakeVideoFrame(IVideoBuffer buffer)
		{
			VideoFrame result = null;
			buffer.WithData(data => {
				double aspectRatio = (double)buffer.MediaWidth / (double)buffer.MediaHeight;
				double targetAspect = (double)buffer.XAspect / (double)buffer.YAspect;

				// if the aspect doesn't match
				// correct the size of the data by resizing the image
				if (Math.Abs(aspectRatio - targetAspect) > 0.001) {
					// copy the original RGB data into a bitmap and then
					// draw that bitmap into another, resized, bitmap
					var origBitmap = new Bitmap(buffer.MediaWidth, buffer.MediaHeight, PixelFormat.Format32bppRgb);
					var origBitmapData = origBitmap.LockBits(
						new Rectangle(0, 0, origBitmap.Width, origBitmap.Height),
						ImageLockMode.WriteOnly, origBitmap.PixelFormat);
					CopyMemory(origBitmapData.Scan0, data, (uint)buffer.NumBytes);
					origBitmap.UnlockBits(origBitmapData);
					
					// round down for width
					int width = (buffer.MediaHeight * buffer.XAspect) / buffer.YAspect;
					var newBitmap = new Bitmap(width, buffer.MediaHeight, PixelFormat.Format32bppRgb);
					
					// draw into the new bitmap using the aspect corrected resolution
					using (Graphics g = Graphics.FromImage(newBitmap))
					{
						g.DrawImage(origBitmap, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height));
					}
					
					origBitmap.Dispose ();
					
					// finally, create a frame from the new, resized, image
					var newBitmapData = newBitmap.LockBits(
						new Rectangle(0, 0, newBitmap.Width, newBitmap.Height),
						ImageLockMode.ReadOnly, newBitmap.PixelFormat);
					result = new VideoFrame(
						width, buffer.MediaHeight, 
						newBitmapData.Stride * newBitmapData.Height, buffer.VerticalFlip);
					result.CopyFrom (newBitmapData.Scan0);
					newBitmap.UnlockBits (newBitmapData);
					newBitmap.Dispose();
					
				} else {
					// just copy the data into a new frame without scaling
					result = new VideoFrame(
						buffer.MediaWidth, buffer.MediaHeight, buffer.NumBytes, 
						buffer.VerticalFlip);
					result.CopyFrom(data);
				}
			});
			return result;
		}
		
		public static AudioBuffer MakeAudioBuffer(IAudioBuffer source) {
			AudioBuffer result = null;
			source.WithData(data => {
				result = new AudioBuffer(
					source.SamplesPerSecond, 
					source.BitsPerSample,
					source.NumChannels, 
					source.NumBytes);
				result.CopyFrom(data);
			});
			return result;
		}
	}
}
