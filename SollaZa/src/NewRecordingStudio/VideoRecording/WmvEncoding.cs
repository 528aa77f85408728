/*
 * Builds a Windows Media writer that takes uncompressed RGB frames on input 0 and encodes them to
 * a WMV2 video stream, plus an optional audio stream, in the given file. Callers create the
 * encoder, call Begin, push samples through WriteSample, then call End. CreateProfile and
 * CreateVideoStream describe the output, while CreateEncoder describes the input format the writer
 * receives.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using WindowsMediaLib;
using WindowsMediaLib.Defs;

namespace SollaZa.NewRecordingStudio.VideoRecording
{
	/// <summary>
	/// Holds the writer and its advanced interface, which is obtained by casting the same object.
	/// </summary>
	public class WmvEncoderState
	{
		public IWMWriter writer;
		public IWMWriterAdvanced writerAdvanced;
	}
	
	public static class WmvEncoding
	{
		const long TicksPerMs = 10000L;
		const int WMV2FourCC = 0x32564D57;
		
		public static WmvEncoderState CreateEncoder(string outputFile, int width, int height, int fps, PixelFormat pixelFormat, bool hasAudio, int samplesPerSec, int numChannels, int bitsPerSample)
		{
			var result = new WmvEncoderState();
			
			IWMProfileManager profileManager;
			WMUtils.WMCreateProfileManager(out profileManager);
			
			IWMProfile profile = CreateProfile (
				profileManager, width, height, fps, 
				hasAudio, samplesPerSec, numChannels, bitsPerSample);
			
			WMUtils.WMCreateWriter(IntPtr.Zero, out result.writer);
			result.writerAdvanced = (IWMWriterAdvanced)result.writer;
			result.writer.SetProfile(profile);
			result.writer.SetOutputFilename(outputFile);
			result.writerAdvanced.SetLiveSource(true);
			
			// configure input
			int inputNum = 0;
			IWMInputMediaProps mediaProps;
			result.writer.GetInputProps(inputNum, out mediaProps);
			
			AMMediaType mediaType = new AMMediaType();
			var vih = new VideoInfoHeader();
			
			// Setup Bitmap info
			vih.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
			vih.BmiHeader.Width = width;
			// A negative height declares a top-down bitmap, so row 0 of each sample is the top of
			// the picture.
			vih.BmiHeader.Height = -height;
			vih.BmiHeader.Planes = 1;
			vih.BmiHeader.Compression = 0;
			vih.BmiHeader.ImageSize = 0;
			vih.BmiHeader.XPelsPerMeter = 0;
			vih.BmiHeader.YPelsPerMeter = 0;
			vih.BmiHeader.ClrUsed = 0;
			vih.BmiHeader.ClrImportant = 0;
			
			switch (pixelFormat) {
				case PixelFormat.Format32bppRgb:
					mediaType.subType = MediaSubType.RGB32;
					vih.BmiHeader.BitCount = 32;
					break;
				case PixelFormat.Format24bppRgb:
					mediaType.subType = MediaSubType.RGB24;
					vih.BmiHeader.BitCount = 24;
					break;
				case PixelFormat.Format16bppRgb555:
					mediaType.subType = MediaSubType.RGB555;
					vih.BmiHeader.BitCount = 16;
					break;
				default:
					// Only 32-bit RGB, 24-bit RGB and 16-bit RGB555 are accepted; any other pixel
					// format throws before the input media type is set.
					throw new Exception("Unrecognized Pixelformat in bitmap");
			}
			vih.SrcRect = new System.Drawing.Rectangle(0, 0, width, height);
			vih.TargetRect = new System.Drawing.Rectangle(0, 0, width, height);
			// For 640x480 at 32 bits: 640 * (480 * 32) / 8 = 1,228,800 bytes per frame. This is
			// also used as the fixed sample size.
			vih.BmiHeader.ImageSize = width * (height * vih.BmiHeader.BitCount) / 8;
			vih.BitRate = vih.BmiHeader.ImageSize * fps;
			vih.BitErrorRate = 0;
			// In 100 ns units; 30 fps gives 10,000,000 / 30 = 333,333, truncated.
			vih.AvgTimePerFrame = 10000000 / fps;

			mediaType.majorType = MediaType.Video;
			mediaType.fixedSizeSamples = true;
			mediaType.temporalCompression = false;
			mediaType.sampleSize = vih.BmiHeader.ImageSize;
			mediaType.formatType = FormatType.VideoInfo;
			mediaType.unkPtr = IntPtr.Zero;
			mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
			
			// The header is pinned so its address stays fixed while SetMediaType reads it.
			// Afterwards the pointer is cleared so the media type holds no stale address.
			var pinnedVih = GCHandle.Alloc(vih, GCHandleType.Pinned);
			try {
				mediaType.formatPtr = pinnedVih.AddrOfPinnedObject();
				mediaProps.SetMediaType(mediaType);
			} finally {
				pinnedVih.Free();
				mediaType.formatPtr = IntPtr.Zero;
			}
			
			// The edited properties are applied to input 0 here; SetMediaType alone only changed
			// the props object.
			result.writer.SetInputProps(inputNum, mediaProps);
			return result;
		}
		
		public static void Begin(WmvEncoderState state)
		{
			// Must follow CreateEncoder; samples are written between Begin and End.
			state.writer.BeginWriting();
		}
		
		public static void End(WmvEncoderState state)
		{
			// Finishes the file; call it once, after the last WriteSample.
			state.writer.EndWriting();
		}
		
		/// <summary>
		/// stream is the writer's input number: video (0) or audio (1), in the order CreateProfile
		/// adds the streams; fillBuffer must write at most sampleSize bytes.
		/// </summary>
		public static void WriteSample(WmvEncoderState state, int stream, long timeStamp, int sampleSize, bool cleanPoint, Action<IntPtr> fillBuffer)
		{
			INSSBuffer buffer;
			// The writer supplies the sample buffer. sampleSize is its capacity, and fillBuffer
			// writes into it directly.
			state.writer.AllocateSample(sampleSize, out buffer);
			try {
				IntPtr bufferPtr;
				buffer.GetBuffer(out bufferPtr);
				fillBuffer (bufferPtr);
				try {
					// Makes up to three write attempts. If the last one fails with the
					// IgnoredWriteSampleError code, the sample is dropped silently; any other
					// error propagates.
					TryNTimes (3, () => {
						state.writer.WriteSample(stream, timeStamp, cleanPoint ? SampleFlag.CleanPoint : SampleFlag.None, buffer);
					});
				} catch (COMException e) {
					if (e.ErrorCode != IgnoredWriteSampleError) {
						throw;
					}
				}
			} finally {
				if (buffer != null) {
					// The buffer is released in every case, including when the write throws.
					Marshal.ReleaseComObject (buffer);
					buffer = null;
				}
			}
		}
		
		const int IgnoredWriteSampleError = unchecked((int)0xC00D002E);
		
		static void TryNTimes(int maxTries, Action action)
		{
			int tries = 0;
			while (true) {
				try {
					++tries;
					action.Invoke();
					break;
				} catch {
					// tries is incremented before each attempt, so maxTries 3 means at most three
					// calls. A maxTries of 0 or less still makes one attempt before rethrowing.
					if (tries < maxTries) {
						continue;
					}
					throw;
				}
			}
		}
		
		public static IWMProfile CreateProfile(IWMProfileManager profileManager, int width, int height, int fps, bool hasAudio, int samplesPerSec, int numChannels, int bitsPerSample)
		{
			var codecInfo = (IWMCodecInfo3)profileManager;
			
			IWMProfile profile;
			// Starts from an empty version 9 profile, so every stream must be added explicitly.
			profileManager.CreateEmptyProfile(WMVersion.V9_0, out profile);
			
			// Stream numbers are 1 for video and 2 for audio; the writer's inputs follow in the
			// same order, 0 for video and 1 for audio, as WriteSample takes them.
			var videoStream = CreateVideoStream(profile, 1, width, height, fps);
			profile.AddStream(videoStream);
			
			// configure the Audio stream

			if (hasAudio) {
				var audioStream = WmvAudioConfig.FindAudioCodec (profileManager, 2, samplesPerSec, numChannels, bitsPerSample);
				profile.AddStream(audioStream);
			}
			
			return profile;
		}
		
		public static IWMStreamConfig CreateVideoStream(IWMProfile profile, int streamNumber, int width, int height, int fps)
		{
			// The same fixed bitrate goes into SetBitrate and into the header's BitRate. With VBR
			// disabled below, the stream is constant bitrate.
			int bitrate = 83886080;
			short bpp = 24;
			// Key frames at most one second apart, in 100 ns units.
			long keyFrameSpacing = 1000 * TicksPerMs;
			int bufferMs = 1000;
			int quality = 95;
			// 30 fps gives 10,000,000 / 30 = 333,333 ticks per frame.
			long avgTimePerFrame = (1000 * TicksPerMs) / fps;
			
			IWMStreamConfig outputStreamConfig;
			profile.CreateNewStream(MediaType.Video, out outputStreamConfig);
			var configProperties = (IWMPropertyVault)outputStreamConfig;
			var mediaProperties = (IWMVideoMediaProps)outputStreamConfig;
			
			outputStreamConfig.SetStreamNumber((short)streamNumber);
			outputStreamConfig.SetConnectionName("video");
			outputStreamConfig.SetBitrate(bitrate);
			outputStreamConfig.SetBufferWindow(bufferMs);

			// disable VBR
			byte[] vbrDisabled = BitConverter.GetBytes(0);
			configProperties.SetProperty("_VBRENABLED", AttrDataType.BOOL, vbrDisabled, vbrDisabled.Length);

			mediaProperties.SetMaxKeyFrameSpacing(keyFrameSpacing);
			mediaProperties.SetQuality(quality);
			

			AMMediaType mediaType = new AMMediaType();
			mediaType.majorType = MediaType.Video;
			mediaType.subType = MediaSubType.WMV2;
			mediaType.fixedSizeSamples = false;
			mediaType.temporalCompression = true;
			mediaType.sampleSize = 0;
			mediaType.unkPtr = IntPtr.Zero;
			mediaType.formatType = FormatType.VideoInfo;

			VideoInfoHeader vih = new VideoInfoHeader();
			vih.SrcRect = new System.Drawing.Rectangle(0, 0, width, height);
			vih.TargetRect = new System.Drawing.Rectangle(0, 0, width, height);
			vih.BitRate = bitrate;
			vih.BitErrorRate = 0;
			vih.AvgTimePerFrame = avgTimePerFrame;
			vih.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
			vih.BmiHeader.Width = width;
			vih.BmiHeader.Height = height;
			vih.BmiHeader.Planes = 1;
			vih.BmiHeader.BitCount = bpp;
			// Pairs the compression field with the WMV2 subtype set on the media type.
			vih.BmiHeader.Compression = WMV2FourCC;
			vih.BmiHeader.ImageSize = width * height * bpp / 8;
			vih.BmiHeader.XPelsPerMeter = 0;
			vih.BmiHeader.YPelsPerMeter = 0;
			vih.BmiHeader.ClrUsed = 0;
			vih.BmiHeader.ClrImportant = 0;
			
			mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
			var pinnedVih = GCHandle.Alloc(vih, GCHandleType.Pinned);
			try {
				mediaType.formatPtr = pinnedVih.AddrOfPinnedObject();
				
				mediaProperties.SetMediaType(mediaType);
				
				// The finally block runs after SetMediaType but before the caller receives the
				// config, so the pinned header is already released by then.
				return outputStreamConfig;
			} finally {
				mediaType.formatPtr = IntPtr.Zero;
				pinnedVih.Free();
			}
		}
	}
}
