// Stand-in for the DirectShow objects MediaSources creates (system device enumerator, filter
// graph, DV splitter, sample grabber) and their pins: plain objects with no device behind them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    static class HResult
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
    }

    /// <summary>
    /// No capture hardware is present, so every category is empty: S_FALSE and no enumerator.
    /// </summary>
    public class CreateDevEnum : ComObject, ICreateDevEnum
    {
        static CreateDevEnum()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(NativeUnknown.Create);
        }

        public int CreateClassEnumerator(Guid pType, out IEnumMoniker ppEnumMoniker, CDef dwFlags)
        {
            ppEnumMoniker = null;
            return HResult.S_FALSE;
        }
    }

    public class FilterGraph : IGraphBuilder, IMediaControl, IMediaFilter
    {
        readonly List<IBaseFilter> filters = new List<IBaseFilter>();
        IReferenceClock syncSource;
        bool running;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            if (pFilter == null)
                return HResult.E_POINTER;
            filters.Add(pFilter);
            return HResult.S_OK;
        }

        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            if (ppinOut == null || ppinIn == null)
                return HResult.E_POINTER;
            // Any two non-null pins are joined, whatever their direction or types; DirectShow's
            // Connect negotiates a media type and can fail.
            Pin.Join(ppinOut, ppinIn);
            return HResult.S_OK;
        }

        public int Run()
        {
            running = true;
            return HResult.S_OK;
        }

        public int SetSyncSource(IReferenceClock pClock)
        {
            syncSource = pClock;
            return HResult.S_OK;
        }
    }

    /// <summary>
    /// Splits interleaved DV into a video output (pin 0) and an audio output (pin 1).
    /// </summary>
    public class DVSplitter : IDVSplitter, IBaseFilter
    {
        readonly IPin[] pins =
        {
            new Pin(PinDirection.Input, MediaType.Interleaved, MediaSubType.DVSD, FormatType.DvInfo),
            new Pin(PinDirection.Output, MediaType.Video, MediaSubType.DVSD, FormatType.VideoInfo),
            new Pin(PinDirection.Output, MediaType.Audio, MediaSubType.PCM, FormatType.WaveEx),
        };

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinEnum(pins);
            return HResult.S_OK;
        }
    }

    /// <summary>
    /// Its input pin accepts the media type set on it; an empty type accepts any.
    /// </summary>
    public class SampleGrabber : ISampleGrabber, IBaseFilter
    {
        readonly Pin input = new Pin(PinDirection.Input, Guid.Empty, Guid.Empty, Guid.Empty);
        bool bufferSamples;
        ISampleGrabberCB callback;
        int callbackMethod;

        public int SetMediaType(AMMediaType pType)
        {
            if (pType == null)
                return HResult.E_POINTER;
            input.mediaType = Pin.Copy(pType);
            return HResult.S_OK;
        }

        public int SetBufferSamples(bool BufferThem)
        {
            bufferSamples = BufferThem;
            return HResult.S_OK;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            // The callback is only stored and never called, unlike DirectShow's sample grabber,
            // which calls it for each sample while the graph runs.
            callback = pCallback;
            callbackMethod = WhichMethodToCallback;
            return HResult.S_OK;
        }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinEnum(new IPin[] { input });
            return HResult.S_OK;
        }
    }

    class Pin : IPin
    {
        readonly PinDirection direction;
        internal AMMediaType mediaType;
        AMMediaType connection;

        public Pin(PinDirection direction, Guid majorType, Guid subType, Guid formatType)
        {
            this.direction = direction;
            mediaType = new AMMediaType { majorType = majorType, subType = subType, formatType = formatType };
        }

        internal static AMMediaType Copy(AMMediaType t)
        {
            return new AMMediaType { majorType = t.majorType, subType = t.subType, formatType = t.formatType };
        }

        /// <summary>
        /// The connection takes the output pin's type when it is a stand-in pin, else the input's.
        /// </summary>
        internal static void Join(IPin output, IPin input)
        {
            var o = output as Pin;
            var i = input as Pin;
            if (o != null)
                o.connection = o.mediaType;
            if (i != null)
                i.connection = o != null ? o.mediaType : i.mediaType;
        }

        public int QueryDirection(out PinDirection pPinDir)
        {
            pPinDir = direction;
            return HResult.S_OK;
        }

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            ppEnum = new MediaTypeEnum(new[] { Copy(mediaType) });
            return HResult.S_OK;
        }

        public int ConnectionMediaType(AMMediaType pmt)
        {
            if (pmt == null)
                return HResult.E_POINTER;
            if (connection == null)
                return HResult.VFW_E_NOT_CONNECTED;
            // Only the three GUIDs are filled and formatPtr stays as given; DirectShow also
            // returns the format block.
            pmt.majorType = connection.majorType;
            pmt.subType = connection.subType;
            pmt.formatType = connection.formatType;
            return HResult.S_OK;
        }
    }

    /// <summary>
    /// Hands out the items in order; S_FALSE once fewer than requested remain.
    /// </summary>
    abstract class ItemEnum<T>
    {
        readonly T[] items;
        int next;

        protected ItemEnum(T[] items)
        {
            this.items = items;
        }

        protected int Fetch(int count, T[] result, IntPtr fetched)
        {
            int n = 0;
            while (n < count && next < items.Length)
                result[n++] = items[next++];
            if (fetched != IntPtr.Zero)
                Marshal.WriteInt32(fetched, n);
            return n == count ? HResult.S_OK : HResult.S_FALSE;
        }
    }

    class PinEnum : ItemEnum<IPin>, IEnumPins
    {
        public PinEnum(IPin[] pins) : base(pins) { }

        public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
        {
            return Fetch(cPins, ppPins, pcFetched);
        }
    }

    class MediaTypeEnum : ItemEnum<AMMediaType>, IEnumMediaTypes
    {
        public MediaTypeEnum(AMMediaType[] types) : base(types) { }

        public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
        {
            return Fetch(cMediaTypes, ppMediaTypes, pcFetched);
        }
    }
}
