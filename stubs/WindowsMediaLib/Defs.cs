// Stand-in for WindowsMediaLib.Defs (Windows Media Format SDK media type definitions): the media
// type, video/audio format headers and GUIDs WmvEncoding and WmvAudioConfig use.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WindowsMediaLib.Defs
{
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public bool fixedSizeSamples;
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public Rectangle SrcRect;
        public Rectangle TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    /// <summary>The Windows WAVEFORMATEX layout.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatEx
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }

    public static class MediaType
    {
        public static readonly Guid Video = FourCC.ToGuid("vids");
        public static readonly Guid Audio = FourCC.ToGuid("auds");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB32 = new Guid("5a0b8f0e-2f44-4c4b-9d0e-1a3c7e2b6f01");
        public static readonly Guid RGB24 = new Guid("5a0b8f0e-2f44-4c4b-9d0e-1a3c7e2b6f02");
        public static readonly Guid RGB555 = new Guid("5a0b8f0e-2f44-4c4b-9d0e-1a3c7e2b6f03");
        public static readonly Guid WMV2 = FourCC.ToGuid("WMV2");
        internal static readonly Guid PCM = FourCC.ToGuid(1);
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("5a0b8f0e-2f44-4c4b-9d0e-1a3c7e2b6f10");
        public static readonly Guid WaveEx = new Guid("5a0b8f0e-2f44-4c4b-9d0e-1a3c7e2b6f11");
    }

    internal static class FourCC
    {
        public static Guid ToGuid(string code)
        {
            return ToGuid(code[0] | code[1] << 8 | code[2] << 16 | code[3] << 24);
        }

        /// <summary>The Windows media subtype GUID built on a FourCC or format tag.</summary>
        public static Guid ToGuid(int code)
        {
            return new Guid(code, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        }
    }
}
