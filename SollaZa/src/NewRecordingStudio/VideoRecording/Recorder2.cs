using System;
using System.Drawing.Imaging;
using SollaZa.NewRecordingStudio.MediaCapture;

namespace SollaZa.NewRecordingStudio.VideoRecording
{
	public enum RecorderMode
	{
		AudioAndVideo
	}

	/// <summary>
	/// Writes composited frames and captured audio to a WMV file. The encoder is created once the
	/// first frame gives the size and the first audio buffer the format; what arrives before both
	/// are known is dropped. Every frame and buffer is copied before the append call returns.
	/// </summary>
	public class Recorder2 : IDisposable
	{
		/// <summary>
		/// The nominal rate the video stream is declared with; each frame carries its own time.
		/// </summary>
		const int NominalFps = 30;
		const int VideoInput = 0;
		const int AudioInput = 1;

		readonly object sync = new object();
		RecorderMode mode;
		string outputFile;
		WmvEncoderState encoder;

		int width, height;
		bool haveVideoSize;
		bool haveAudioFormat;
		int samplesPerSecond, numChannels, bitsPerSample;
		TimeSpan lastVideoTime = TimeSpan.Zero;
		TimeSpan audioTime;

		public Recorder2(RecorderMode mode, string outputFile)
		{
			this.mode = mode;
			this.outputFile = outputFile;
		}

		public void AppendVideoFrame(RefCounted<VideoFrame> frame, TimeSpan timestamp)
		{
			lock (sync) {
				var vf = frame.Value;
				if (!haveVideoSize) {
					width = vf.Width;
					height = vf.Height;
					haveVideoSize = true;
				}
				lastVideoTime = timestamp;
				if (!EnsureEncoder())
					return;
				int size = width * height * 3;
				WmvEncoding.WriteSample(encoder, VideoInput, timestamp.Ticks, size, true, ptr => CopyBytes(vf.Data, ptr, size));
			}
		}

		public void AppendAudioSample(RefCounted<AudioBuffer> buffer)
		{
			lock (sync) {
				var ab = buffer.Value;
				if (!haveAudioFormat) {
					samplesPerSecond = ab.SamplesPerSecond;
					numChannels = ab.NumChannels;
					bitsPerSample = ab.BitsPerSample;
					haveAudioFormat = true;
					// Audio starts at the video time reached when the encoder opens, so both
					// streams begin together.
					audioTime = lastVideoTime;
				}
				if (!EnsureEncoder())
					return;
				WmvEncoding.WriteSample(encoder, AudioInput, audioTime.Ticks, ab.DataLength, false, ptr => CopyBytes(ab.Data, ptr, ab.DataLength));
				audioTime += ab.GetDuration();
			}
		}

		bool EnsureEncoder()
		{
			if (encoder != null)
				return true;
			if (!haveVideoSize || (mode == RecorderMode.AudioAndVideo && !haveAudioFormat))
				return false;
			encoder = WmvEncoding.CreateEncoder(outputFile, width, height, NominalFps, PixelFormat.Format24bppRgb,
				mode == RecorderMode.AudioAndVideo, samplesPerSecond, numChannels, bitsPerSample);
			WmvEncoding.Begin(encoder);
			return true;
		}

		static unsafe void CopyBytes(IntPtr source, IntPtr target, int size)
		{
			Buffer.MemoryCopy(source.ToPointer(), target.ToPointer(), size, size);
		}

		public void Dispose()
		{
			lock (sync) {
				if (encoder != null) {
					WmvEncoding.End(encoder);
					encoder = null;
				}
			}
		}
	}
}
