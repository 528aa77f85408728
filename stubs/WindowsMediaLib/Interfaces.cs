// Stand-in for WindowsMediaLib's Windows Media Format SDK interfaces and enums: only the members
// WmvEncoding and WmvAudioConfig call. Failures are thrown as COMException.
using System;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    public enum AttrDataType
    {
        BOOL
    }

    [Flags]
    public enum SampleFlag
    {
        None = 0,
        CleanPoint = 1
    }

    public enum WMVersion
    {
        V9_0
    }

    public interface IWMProfileManager
    {
        void CreateEmptyProfile(WMVersion version, out IWMProfile profile);
    }

    public interface IWMCodecInfo3
    {
        void GetCodecInfoCount(Guid majorType, out int count);
        void GetCodecFormatCount(Guid majorType, int codecIndex, out int count);
        void GetCodecFormat(Guid majorType, int codecIndex, int formatIndex, out IWMStreamConfig config);
        void SetCodecEnumerationSetting(Guid majorType, int codecIndex, string name, AttrDataType type, byte[] value, int length);
    }

    public interface IWMProfile
    {
        void AddStream(IWMStreamConfig config);
        void CreateNewStream(Guid majorType, out IWMStreamConfig config);
    }

    public interface IWMStreamConfig
    {
        void SetStreamNumber(short streamNumber);
        void SetConnectionName(string name);
        void SetBitrate(int bitrate);
        void SetBufferWindow(int milliseconds);
    }

    public interface IWMMediaProps
    {
        /// <summary>With a null type only the size is returned; otherwise the type is filled and its
        /// format block allocated (freed by WMUtils.FreeWMMediaType).</summary>
        void GetMediaType(AMMediaType mediaType, ref int size);
        void SetMediaType(AMMediaType mediaType);
    }

    public interface IWMInputMediaProps : IWMMediaProps
    {
    }

    public interface IWMVideoMediaProps : IWMMediaProps
    {
        void SetMaxKeyFrameSpacing(long spacing);
        void SetQuality(int quality);
    }

    public interface IWMPropertyVault
    {
        void SetProperty(string name, AttrDataType type, byte[] value, int length);
    }

    public interface IWMWriter
    {
        void SetProfile(IWMProfile profile);
        void SetOutputFilename(string fileName);
        void GetInputProps(int inputNum, out IWMInputMediaProps props);
        void SetInputProps(int inputNum, IWMInputMediaProps props);
        void BeginWriting();
        void EndWriting();
        void AllocateSample(int size, out INSSBuffer sample);
        void WriteSample(int inputNum, long sampleTime, SampleFlag flags, INSSBuffer sample);
    }

    public interface IWMWriterAdvanced
    {
        void SetLiveSource(bool isLiveSource);
    }

    /// <summary>A sample buffer; it is a COM object, released by its user with Marshal.ReleaseComObject.</summary>
    [ComImport, Guid("3f7c2a61-8d4e-4b0a-9c55-2e61b07d4a19"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INSSBuffer
    {
        void GetBuffer(out IntPtr buffer);
    }

    public static class WMUtils
    {
        public static void WMCreateProfileManager(out IWMProfileManager profileManager)
        {
            profileManager = new ProfileManager();
        }

        public static void WMCreateWriter(IntPtr certificate, out IWMWriter writer)
        {
            writer = new Writer();
        }

        public static void FreeWMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
            }
            mediaType.formatSize = 0;
            if (mediaType.unkPtr != IntPtr.Zero)
            {
                Marshal.Release(mediaType.unkPtr);
                mediaType.unkPtr = IntPtr.Zero;
            }
        }
    }

    internal static class HResult
    {
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);

        public static COMException Error(string message, int hr)
        {
            return new COMException(message, hr);
        }
    }
}
