// Stand-in for the Windows Media Format SDK profile manager, profiles and stream configurations:
// one audio codec (PCM) with the usual CD/DVD/voice wave formats, and streams that keep the
// settings and media type they are given.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    /// <summary>
    /// The real profile manager is not shown, so the comments in this file stay limited to the few
    /// places where this stub does less than the SDK.
    /// </summary>
    internal class ProfileManager : IWMProfileManager, IWMCodecInfo3
    {
        private static readonly int[] PcmRates = { 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
        private static readonly short[] PcmChannels = { 1, 2 };
        private static readonly short[] PcmBits = { 8, 16 };
        private readonly Dictionary<string, byte[]> enumerationSettings = new Dictionary<string, byte[]>();

        /// <summary>
        /// The version argument is ignored here, while the SDK creates a profile of the requested
        /// version.
        /// </summary>
        public void CreateEmptyProfile(WMVersion version, out IWMProfile profile)
        {
            profile = new Profile();
        }

        /// <summary>
        /// Only one audio codec exists here and no video codecs, while the SDK reports the codecs
        /// installed on the machine.
        /// </summary>
        public void GetCodecInfoCount(Guid majorType, out int count)
        {
            count = majorType == MediaType.Audio ? 1 : 0;
        }

        public void GetCodecFormatCount(Guid majorType, int codecIndex, out int count)
        {
            CheckCodec(majorType, codecIndex);
            count = PcmRates.Length * PcmChannels.Length * PcmBits.Length;
        }

        public void GetCodecFormat(Guid majorType, int codecIndex, int formatIndex, out IWMStreamConfig config)
        {
            int count;
            GetCodecFormatCount(majorType, codecIndex, out count);
            if (formatIndex < 0 || formatIndex >= count)
            {
                throw HResult.Error("No such codec format.", HResult.E_INVALIDARG);
            }
            var format = new WaveFormatEx();
            format.wFormatTag = 1;
            format.nSamplesPerSec = PcmRates[formatIndex / (PcmChannels.Length * PcmBits.Length)];
            format.nChannels = PcmChannels[formatIndex / PcmBits.Length % PcmChannels.Length];
            format.wBitsPerSample = PcmBits[formatIndex % PcmBits.Length];
            format.nBlockAlign = (short)(format.nChannels * format.wBitsPerSample / 8);
            format.nAvgBytesPerSec = format.nSamplesPerSec * format.nBlockAlign;

            var stream = new MediaProps(MediaType.Audio);
            stream.SetFormat(MediaSubType.PCM, FormatType.WaveEx, format);
            stream.SetBitrate(format.nAvgBytesPerSec * 8);
            config = stream;
        }

        /// <summary>
        /// The stored settings never change the format list here, while in the SDK settings such as
        /// VBR do change it.
        /// </summary>
        public void SetCodecEnumerationSetting(Guid majorType, int codecIndex, string name, AttrDataType type, byte[] value, int length)
        {
            CheckCodec(majorType, codecIndex);
            var copy = new byte[length];
            Array.Copy(value, copy, length);
            enumerationSettings[name] = copy;
        }

        private static void CheckCodec(Guid majorType, int codecIndex)
        {
            if (majorType != MediaType.Audio || codecIndex != 0)
            {
                throw HResult.Error("No such codec.", HResult.E_INVALIDARG);
            }
        }
    }

    internal class Profile : IWMProfile
    {
        internal readonly List<MediaProps> Streams = new List<MediaProps>();

        /// <summary>
        /// This keeps the caller's object, while the SDK's AddStream stores a copy of the
        /// configuration.
        /// </summary>
        public void AddStream(IWMStreamConfig config)
        {
            var stream = config as MediaProps;
            if (stream == null)
            {
                throw HResult.Error("No stream configuration given.", HResult.E_POINTER);
            }
            if (Streams.Exists(s => s.StreamNumber == stream.StreamNumber))
            {
                throw HResult.Error("Stream number " + stream.StreamNumber + " is already in the profile.", HResult.E_INVALIDARG);
            }
            Streams.Add(stream);
        }

        public void CreateNewStream(Guid majorType, out IWMStreamConfig config)
        {
            config = new MediaProps(majorType);
        }
    }

    /// <summary>A stream configuration or a writer input's properties: settings and a media type.</summary>
    internal class MediaProps : IWMStreamConfig, IWMInputMediaProps, IWMVideoMediaProps, IWMPropertyVault
    {
        internal readonly Dictionary<string, byte[]> Properties = new Dictionary<string, byte[]>();

        public MediaProps(Guid majorType)
        {
            MajorType = majorType;
            Format = new byte[0];
        }

        internal short StreamNumber { get; private set; }
        internal string ConnectionName { get; private set; }
        internal int Bitrate { get; private set; }
        internal int BufferWindow { get; private set; }
        internal long MaxKeyFrameSpacing { get; private set; }
        internal int Quality { get; private set; }
        internal Guid MajorType { get; private set; }
        internal Guid SubType { get; private set; }
        internal Guid FormatType { get; private set; }
        internal bool FixedSizeSamples { get; private set; }
        internal bool TemporalCompression { get; private set; }
        internal int SampleSize { get; private set; }
        internal byte[] Format { get; private set; }

        public void SetStreamNumber(short streamNumber) { StreamNumber = streamNumber; }
        public void SetConnectionName(string name) { ConnectionName = name; }
        public void SetBitrate(int bitrate) { Bitrate = bitrate; }
        public void SetBufferWindow(int milliseconds) { BufferWindow = milliseconds; }
        public void SetMaxKeyFrameSpacing(long spacing) { MaxKeyFrameSpacing = spacing; }
        public void SetQuality(int quality) { Quality = quality; }

        public void SetProperty(string name, AttrDataType type, byte[] value, int length)
        {
            var copy = new byte[length];
            Array.Copy(value, copy, length);
            Properties[name] = copy;
        }

        internal void SetFormat(Guid subType, Guid formatType, object format)
        {
            SubType = subType;
            FormatType = formatType;
            Format = new byte[Marshal.SizeOf(format)];
            GCHandle pinned = GCHandle.Alloc(Format, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(format, pinned.AddrOfPinnedObject(), false);
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Size here counts only the format block, while the SDK's size covers the whole media type
        /// structure plus its format block.
        /// </summary>
        public void GetMediaType(AMMediaType mediaType, ref int size)
        {
            if (mediaType == null)
            {
                size = Format.Length;
                return;
            }
            if (size < Format.Length)
            {
                throw HResult.Error("The media type buffer is too small.", HResult.E_INVALIDARG);
            }
            mediaType.majorType = MajorType;
            mediaType.subType = SubType;
            mediaType.formatType = FormatType;
            mediaType.fixedSizeSamples = FixedSizeSamples;
            mediaType.temporalCompression = TemporalCompression;
            mediaType.sampleSize = SampleSize;
            mediaType.unkPtr = IntPtr.Zero;
            mediaType.formatSize = Format.Length;
            mediaType.formatPtr = Marshal.AllocCoTaskMem(Format.Length);
            Marshal.Copy(Format, 0, mediaType.formatPtr, Format.Length);
            size = Format.Length;
        }

        public void SetMediaType(AMMediaType mediaType)
        {
            if (mediaType == null || (mediaType.formatSize > 0 && mediaType.formatPtr == IntPtr.Zero))
            {
                throw HResult.Error("No media type or format block given.", HResult.E_POINTER);
            }
            if (mediaType.majorType != MajorType)
            {
                throw HResult.Error("The media type does not match the stream type.", HResult.E_INVALIDARG);
            }
            SubType = mediaType.subType;
            FormatType = mediaType.formatType;
            FixedSizeSamples = mediaType.fixedSizeSamples;
            TemporalCompression = mediaType.temporalCompression;
            SampleSize = mediaType.sampleSize;
            Format = new byte[mediaType.formatSize];
            if (Format.Length > 0)
            {
                Marshal.Copy(mediaType.formatPtr, Format, 0, Format.Length);
            }
        }
    }
}
