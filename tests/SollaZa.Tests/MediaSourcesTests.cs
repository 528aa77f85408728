using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using DirectShowLib;
using MediaSources;
using MediaSources.DirectShowHelpers;
using Xunit;

namespace SollaZa.Tests
{
    public class MediaSourcesTests
    {
        /// <summary>
        /// VFW_S_NO_STOP_TIME has the severity bit clear, so it is a success and the sample still
        /// has a start time.
        /// </summary>
        const int VFW_S_NO_STOP_TIME = 0x00040270;
        const int VFW_E_SAMPLE_TIME_NOT_SET = unchecked((int)0x80040249);
        const int E_FAIL = unchecked((int)0x80004005);
        const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        const long Start = 1234567;

        class FakeSample : IMediaSample
        {
            public int TimeResult;
            public IntPtr Pointer = new IntPtr(0x1000);
            public bool TimeRead;

            public int GetPointer(out IntPtr ppBuffer) { ppBuffer = Pointer; return 0; }
            /// <summary>
            /// Size 4096 and data length 1920 differ so the tests can tell which one feeds
            /// NumBytes: video buffers report 4096, audio buffers 1920.
            /// </summary>
            public int GetSize() { return 4096; }
            public int GetActualDataLength() { return 1920; }
            public int GetMediaType(out AMMediaType ppMediaType) { ppMediaType = null; return 1; }

            public int GetTime(out long pTimeStart, out long pTimeEnd)
            {
                TimeRead = true;
                pTimeStart = Start;
                pTimeEnd = Start + 100;
                return TimeResult;
            }
        }

        class FakeCapsPin : IPin, IAMStreamConfig
        {
            public Tuple<AMMediaType, VideoStreamConfigCaps>[] Caps;

            public int GetNumberOfCapabilities(out int piCount, out int piSize)
            {
                piCount = Caps.Length;
                // The caller allocates pSCC from this size, and StructureToPtr below writes into
                // that block, so VideoStreamConfigCaps must fit in 128 bytes.
                piSize = 128;
                return 0;
            }

            public int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC)
            {
                ppmt = Caps[iIndex].Item1;
                Marshal.StructureToPtr(Caps[iIndex].Item2, pSCC, false);
                return 0;
            }

            public int QueryDirection(out PinDirection pPinDir) { throw new NotSupportedException(); }
            public int EnumMediaTypes(out IEnumMediaTypes ppEnum) { throw new NotSupportedException(); }
            public int ConnectionMediaType(AMMediaType pmt) { throw new NotSupportedException(); }
            public int SetFormat(AMMediaType pmt) { throw new NotSupportedException(); }
            public int GetFormat(out AMMediaType pmt) { throw new NotSupportedException(); }
        }

        /// <summary>A media type whose format block holds the given header (zero-padded).</summary>
        sealed class Format : IDisposable
        {
            public readonly AMMediaType Type = new AMMediaType();

            public Format(Guid formatType, object header)
            {
                Type.formatType = formatType;
                // The 256 zeroed bytes keep the block larger than the header, so any field read
                // past the header comes back as zero.
                Type.formatPtr = Marshal.AllocHGlobal(256);
                Marshal.Copy(new byte[256], 0, Type.formatPtr, 256);
                Marshal.StructureToPtr(header, Type.formatPtr, false);
            }

            public void Dispose() { Marshal.FreeHGlobal(Type.formatPtr); }
        }

        static Format VideoInfo(int width, int height, RECT src)
        {
            var header = new VideoInfoHeader { SrcRect = src };
            header.BmiHeader.Width = width;
            header.BmiHeader.Height = height;
            // The tests expect this compression value to come back unchanged in the supported
            // format list.
            header.BmiHeader.Compression = 0x32595559;
            return new Format(FormatType.VideoInfo, header);
        }

        static Format Wave(int rate, short bits, short channels)
        {
            return new Format(FormatType.WaveEx, new WaveFormatEx
            {
                wFormatTag = 1, nSamplesPerSec = rate, wBitsPerSample = bits, nChannels = channels,
                nBlockAlign = (short)(bits / 8 * channels), nAvgBytesPerSec = rate * bits / 8 * channels
            });
        }

        static RECT Rect(int left, int top, int right, int bottom)
        {
            return new RECT { left = left, top = top, right = right, bottom = bottom };
        }

        // VideoBuffer, AudioBuffer and DeviceHelpers are internal to MediaSources.
        static object Internal(string type, string method, params object[] args)
        {
            var t = typeof(VideoConfig).Assembly.GetType("MediaSources.DirectShowHelpers." + type, true);
            try
            {
                return method == null ? Activator.CreateInstance(t, args) : t.GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets Assert.Throws see the COMException itself
                // rather than the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // This line is never reached, but the compiler requires it because it cannot tell
                // that Throw never returns.
                throw;
            }
        }

        /// <summary>
        /// A positive bitmap height gives a flip, and a negative one gives no flip with its
        /// absolute value as the height. A zero bitmap size falls back to the source rectangle,
        /// where top greater than bottom gives no flip. The aspect here is just width by height.
        /// </summary>
        [Theory]
        [InlineData(640, 480, 0, 0, 0, 0, 640, 480, true)]
        [InlineData(640, -480, 0, 0, 0, 0, 640, 480, false)]
        [InlineData(0, 0, 0, 0, 320, 240, 320, 240, true)]
        [InlineData(0, 0, 0, 240, 320, 0, 320, 240, false)]
        public void VideoConfig_TakesSizeAndFlipFromBitmapHeaderOrSourceRect(
            int bmiWidth, int bmiHeight, int left, int top, int right, int bottom,
            int width, int height, bool flip)
        {
            using (var format = VideoInfo(bmiWidth, bmiHeight, Rect(left, top, right, bottom)))
            {
                var config = new VideoConfig(format.Type);

                Assert.Equal(width, config.MediaWidth);
                Assert.Equal(height, config.MediaHeight);
                Assert.Equal(flip, config.VerticalFlip);
                Assert.Equal(width, config.XAspect);
                Assert.Equal(height, config.YAspect);
            }
        }

        /// <summary>
        /// The aspect comes from PictAspectRatio (16:9), not from the size. The size comes from the
        /// bitmap header when it is set and from the source rectangle otherwise.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 720, 576, 720, 576, true)]
        [InlineData(1920, -1080, 0, 0, 1920, 1080, false)]
        [InlineData(720, 576, 0, 0, 720, 576, true)]
        public void VideoConfigAndBuffer_VideoInfo2_TakeItsBitmapHeaderAndPictureAspectRatio(
            int bmiWidth, int bmiHeight, int right, int bottom, int width, int height, bool flip)
        {
            var header = new VideoInfoHeader2 { SrcRect = Rect(0, 0, right, bottom), PictAspectRatioX = 16, PictAspectRatioY = 9 };
            header.BmiHeader.Width = bmiWidth;
            header.BmiHeader.Height = bmiHeight;
            using (var format = new Format(FormatType.VideoInfo2, header))
            {
                var config = new VideoConfig(format.Type);
                var frame = (IVideoBuffer)Internal("VideoBuffer", null, new FakeSample(), format.Type);

                var expected = new object[] { width, height, flip, 16, 9 };
                Assert.Equal(expected, new object[] { config.MediaWidth, config.MediaHeight, config.VerticalFlip, config.XAspect, config.YAspect });
                Assert.Equal(expected, new object[] { frame.MediaWidth, frame.MediaHeight, frame.VerticalFlip, frame.XAspect, frame.YAspect });
            }
        }

        [Fact]
        public void VideoBuffer_DescribesFrameOfSample()
        {
            var sample = new FakeSample();
            using (var format = VideoInfo(320, -240, Rect(0, 0, 0, 0)))
            {
                var frame = (IVideoBuffer)Internal("VideoBuffer", null, sample, format.Type);

                Assert.Equal(320, frame.MediaWidth);
                Assert.Equal(240, frame.MediaHeight);
                Assert.False(frame.VerticalFlip);
                // NumBytes here is the sample's full size from GetSize, not its data length.
                Assert.Equal(4096, frame.NumBytes);
                // The start time is taken as ticks, since sample times and TimeSpan ticks are both
                // in 100 ns units.
                Assert.Equal(TimeSpan.FromTicks(Start), frame.SampleTime);
                IntPtr data = IntPtr.Zero;
                frame.WithData(p => data = p);
                Assert.Equal(sample.Pointer, data);
            }
        }

        /// <summary>
        /// A successful GetTime gives the start time, and VFW_E_SAMPLE_TIME_NOT_SET gives no time.
        /// Any other failure throws, as the next test shows.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(VFW_S_NO_STOP_TIME, true)]
        [InlineData(VFW_E_SAMPLE_TIME_NOT_SET, false)]
        public void VideoBuffer_SampleTimeFollowsGetTimeResult(int hr, bool hasTime)
        {
            using (var format = VideoInfo(320, 240, Rect(0, 0, 0, 0)))
            {
                var frame = (IVideoBuffer)Internal("VideoBuffer", null, new FakeSample { TimeResult = hr }, format.Type);

                Assert.Equal(hasTime ? TimeSpan.FromTicks(Start) : (TimeSpan?)null, frame.SampleTime);
            }
        }

        [Theory]
        [InlineData(E_FAIL)]
        [InlineData(VFW_E_NOT_CONNECTED)]
        public void VideoBuffer_OtherGetTimeFailureThrows(int hr)
        {
            using (var format = VideoInfo(320, 240, Rect(0, 0, 0, 0)))
            {
                Assert.Throws<COMException>(() => Internal("VideoBuffer", null, new FakeSample { TimeResult = hr }, format.Type));
            }
        }

        [Fact]
        public void AudioBufferAndConfig_ReadWaveFormat()
        {
            using (var format = Wave(48000, 16, 2))
            {
                var buffer = (IAudioBuffer)Internal("AudioBuffer", null, new FakeSample(), format.Type, false);
                var config = new AudioConfig(format.Type);

                // NumBytes here is 1920, the actual data length, unlike the 4096 reported for
                // video frames.
                Assert.Equal(new[] { 48000, 16, 2, 1920 }, new[] { buffer.SamplesPerSecond, buffer.BitsPerSample, buffer.NumChannels, buffer.NumBytes });
                Assert.Equal(new[] { 48000, 16, 2 }, new[] { config.SamplesPerSecond, config.BitsPerSample, config.NumChannels });
            }
        }

        /// <summary>
        /// When timestamps are ignored, GetTime is never called and the sample time stays null.
        /// </summary>
        [Theory]
        [InlineData(0, false, true)]
        [InlineData(VFW_S_NO_STOP_TIME, false, true)]
        [InlineData(VFW_E_SAMPLE_TIME_NOT_SET, false, false)]
        [InlineData(0, true, false)]
        public void AudioBuffer_SampleTimeFollowsGetTimeResult(int hr, bool ignoreTimeStamp, bool hasTime)
        {
            var sample = new FakeSample { TimeResult = hr };
            using (var format = Wave(44100, 16, 1))
            {
                var buffer = (IAudioBuffer)Internal("AudioBuffer", null, sample, format.Type, ignoreTimeStamp);

                Assert.Equal(hasTime ? TimeSpan.FromTicks(Start) : (TimeSpan?)null, buffer.SampleTime);
                Assert.Equal(!ignoreTimeStamp, sample.TimeRead);
            }
        }

        [Theory]
        [InlineData(E_FAIL)]
        [InlineData(VFW_E_NOT_CONNECTED)]
        public void AudioBuffer_OtherGetTimeFailureThrows(int hr)
        {
            using (var format = Wave(44100, 16, 1))
            {
                Assert.Throws<COMException>(() => Internal("AudioBuffer", null, new FakeSample { TimeResult = hr }, format.Type, false));
            }
        }

        static Tuple<AMMediaType, VideoStreamConfigCaps> Cap(AMMediaType type, long minInterval, long maxInterval)
        {
            return Tuple.Create(type, new VideoStreamConfigCaps { MinFrameInterval = minInterval, MaxFrameInterval = maxInterval });
        }

        /// <summary>
        /// The WaveEx cap is left out of the list. For the VGA cap, 333667 × 100 ns gives
        /// 10,000,000 / 333,667 ≈ 29.97 frames per second.
        /// </summary>
        [Fact]
        public void SupportedFormats_ListVideoInfoAndDvCapsWithRoundedRates()
        {
            using (var vga = VideoInfo(640, 480, Rect(0, 0, 0, 0)))
            {
                var pin = new FakeCapsPin
                {
                    Caps = new[]
                    {
                        Cap(vga.Type, 333667, 20000000),
                        Cap(new AMMediaType { formatType = FormatType.WaveEx }, 400000, 400000),
                        Cap(new AMMediaType { formatType = FormatType.DvInfo }, 400000, 400000),
                    }
                };

                var formats = (VideoStreamFormat[])Internal("DeviceHelpers", "GetSupportedFormats", pin);

                Assert.Equal(new[]
                {
                    new VideoStreamFormat(640, 480, 0x32595559, 1, 29.97),
                    new VideoStreamFormat(720, 576, 0, 50, 50),
                }, formats);
                Assert.Equal(333667L, Internal("DeviceHelpers", "GetMinFrameInterval", pin));
                Assert.Equal(20000000L, Internal("DeviceHelpers", "GetMaxFrameInterval", pin));
            }
        }

        [Fact]
        public void FrameIntervals_WithoutCaps_AreTheDocumentedDefaults()
        {
            // With no caps, the minimum starts at long.MaxValue and the maximum at 0, so any real
            // cap would replace both.
            var pin = new FakeCapsPin { Caps = new Tuple<AMMediaType, VideoStreamConfigCaps>[0] };

            Assert.Equal(long.MaxValue, Internal("DeviceHelpers", "GetMinFrameInterval", pin));
            Assert.Equal(0L, Internal("DeviceHelpers", "GetMaxFrameInterval", pin));
        }

        [Fact]
        public void DeviceEnumeration_WithNoCapture_FindsNoDevices()
        {
            // This passes only on a machine with no video or audio capture device.
            foreach (var category in new[] { FilterCategory.VideoInputDevice, FilterCategory.AudioInputDevice })
            {
                Assert.Empty((System.Collections.IEnumerable)Internal("DeviceEnumeration", "GetDevicesInCategory", category));
            }
        }
    }
}
