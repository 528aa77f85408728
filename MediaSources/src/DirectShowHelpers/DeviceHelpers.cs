/*
 * Inspects DirectShow capture devices and their pins. MakeDeviceData binds a device moniker to a
 * filter, walks its output pins and keeps the first interleaved, video and audio pins, holding an
 * extra reference on each pin it keeps. It also lists the video formats the chosen pin offers. The
 * With* methods enumerate pins, media types and stream capabilities into a callback, and they
 * release or free each item once the callback returns. A callback that needs to keep an item must
 * therefore add its own reference first, as MakeDeviceData and GetPin do, and DisposeDeviceData
 * later releases what MakeDeviceData kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using MediaSources.Utils;

namespace MediaSources.DirectShowHelpers
{
    static class DeviceHelpers
    {
        public static bool HasVideoStream(DeviceData deviceData)
        {
            // NB: Even if the source is interleaved, we still expose it as a video device
            // because the grabber knows how to consume interleaved streams.
            return deviceData.interleavedPin != null || deviceData.videoPin != null;
        }

        public static bool HasAudioStream(DeviceData deviceData)
        {
            // NB: Even if the source is interleaved, we still expose it as an audio device
            // because the grabber knows how to consume interleaved streams.
            return deviceData.interleavedPin != null || deviceData.audioPin != null;
        }

        /// <summary>
        /// Releases the pins and filter taken by MakeDeviceData; the moniker stored in the data is
        /// not released here.
        /// </summary>
        public static void DisposeDeviceData(DeviceData deviceData)
        {
            if (deviceData.interleavedPin != null)
                Marshal.ReleaseComObject(deviceData.interleavedPin);
            if (deviceData.videoPin != null)
                Marshal.ReleaseComObject(deviceData.videoPin);
            if (deviceData.audioPin != null)
                Marshal.ReleaseComObject(deviceData.audioPin);
            if (deviceData.filter != null)
                Marshal.ReleaseComObject(deviceData.filter);
        }

        /// <summary>
        /// Returns null when no output pin offers interleaved, video or audio media, and releases
        /// the filter in that case.
        /// </summary>
        public static DeviceData MakeDeviceData(IMoniker moniker)
        {
            var data = new DeviceData();
            data.moniker = moniker;
            data.friendlyName = GetFriendlyName(moniker);
            data.filter = ConstructFilter(moniker);

            IPin firstInterleavedPin = null;
            IPin firstVideoPin = null;
            IPin firstAudioPin = null;

            // Each kept pin gets AddRcwRef because WithPins releases every pin after this callback
            // returns. Without it, the stored pins would be dead wrappers.
            WithPins(data.filter, pin =>
            {
                var pinDir = GetPinDirection(pin);
                if (pinDir == PinDirection.Output)
                {
                    // The else-if chain puts each pin into one category only. A pin that offers
                    // both interleaved and video types counts as interleaved, and a later pin of
                    // an already filled category is ignored.
                    if (firstInterleavedPin == null && PinHasMediaType(pin, MediaType.Interleaved))
                    {
                        firstInterleavedPin = pin;
                        pin.AddRcwRef();
                    }
                    else if (firstVideoPin == null && PinHasMediaType(pin, MediaType.Video))
                    {
                        firstVideoPin = pin;
                        pin.AddRcwRef();
                    }
                    else if (firstAudioPin == null && PinHasMediaType(pin, MediaType.Audio))
                    {
                        firstAudioPin = pin;
                        pin.AddRcwRef();
                    }
                }
            });

            if (firstInterleavedPin == null && firstVideoPin == null && firstAudioPin == null)
            {
                Marshal.ReleaseComObject(data.filter);
                return null;
            }
            else
            {
                // An interleaved pin wins outright: the separate video and audio pins are then
                // never stored, so their extra references taken above are released here.
                if (firstInterleavedPin != null)
                {
                    if (firstVideoPin != null)
                        Marshal.ReleaseComObject(firstVideoPin);
                    if (firstAudioPin != null)
                        Marshal.ReleaseComObject(firstAudioPin);
                    data.interleavedPin = firstInterleavedPin;
                    data.supportedVideoFormats = GetSupportedFormats(firstInterleavedPin);
                }
                else
                {
                    data.videoPin = firstVideoPin;
                    data.audioPin = firstAudioPin;
                    if (firstVideoPin != null)
                    {
                        data.supportedVideoFormats = GetSupportedFormats(firstVideoPin);
                    }
                    else
                    {
                        // A device with only an audio pin still gets an empty, non-null format
                        // list.
                        data.supportedVideoFormats = new VideoStreamFormat[] { };
                    }
                }

                return data;
            }
        }

        /// <summary>
        /// Frame intervals are in 100-nanosecond units. With no capabilities the result stays
        /// Int64.MaxValue.
        /// </summary>
        public static long GetMinFrameInterval(IPin pin)
        {
            long minInterval = Int64.MaxValue;
            WithStreamCaps(pin, (mediaType, configCaps) =>
            {
                minInterval = Math.Min(minInterval, configCaps.MinFrameInterval);
            });
            return minInterval;
        }

        /// <summary>
        /// With no capabilities the result stays 0.
        /// </summary>
        public static long GetMaxFrameInterval(IPin pin)
        {
            long maxInterval = 0;
            WithStreamCaps(pin, (mediaType, configCaps) =>
            {
                maxInterval = Math.Max(maxInterval, configCaps.MaxFrameInterval);
            });
            return maxInterval;
        }

        /// <summary>
        /// Turns each VideoInfo capability into a size, compression and fps range. DvInfo
        /// capabilities get one fixed entry, and other format types are skipped.
        /// </summary>
        public static VideoStreamFormat[] GetSupportedFormats(IPin pin)
        {
            var result = new List<VideoStreamFormat>();
            WithStreamCaps(pin, (mediaType, configCaps) =>
            {
                if (mediaType.formatType == FormatType.VideoInfo)
                {
                    var header = new VideoInfoHeader();
                    Marshal.PtrToStructure(mediaType.formatPtr, header);

                    // 10,000,000 units make one second, so a MaxFrameInterval of 333667 gives
                    // 29.97 fps. The floor of 1 keeps very long intervals from reporting rates
                    // below 1 fps.
                    double minFps = Math.Max(1, 10000000.0 / configCaps.MaxFrameInterval);
                    double maxFps = 10000000.0 / configCaps.MinFrameInterval;

                    // Round the rates a little. It's annoying to see rates like
                    // 29.9700375213675 in report summaries.
                    minFps = Math.Round(minFps, 2);
                    maxFps = Math.Round(maxFps, 2);

                    result.Add(new VideoStreamFormat(
                        header.BmiHeader.Width,
                        header.BmiHeader.Height,
                        header.BmiHeader.Compression,
                        minFps,
                        maxFps
                    ));
                }
                else if (mediaType.formatType == FormatType.DvInfo)
                {
                    // This entry is not read from the format block; it is always the same constant
                    // size and rate.
                    result.Add(new VideoStreamFormat(
                        720, 576,
                        0,
                        50, 50
                    ));
                }
            });
            return result.ToArray();
        }

        /// <summary>
        /// Returns the index-th pin of the given direction, counting only pins of that direction.
        /// It returns null if there are fewer. The returned pin carries an added reference that the
        /// caller must release.
        /// </summary>
        public static IPin GetPin(IBaseFilter filter, int index, PinDirection pinDir)
        {
            IPin result = null;
            int currIndex = 0;
            WithPins(filter, pin =>
            {
                if (GetPinDirection(pin) == pinDir)
                {
                    if (currIndex == index)
                    {
                        result = pin;
                        pin.AddRcwRef();
                    }
                    currIndex++;
                }
            });
            return result;
        }

        static IBaseFilter ConstructFilter(IMoniker moniker)
        {
            var iid_IBaseFilter = typeof(IBaseFilter).GUID;
            object o;
            // Binding to IBaseFilter creates the device's capture filter object.
            moniker.BindToObject(null, null, ref iid_IBaseFilter, out o);
            return (IBaseFilter)o;
        }

        static string GetFriendlyName(IMoniker moniker)
        {
            int hr;
            Guid iid_IPropertyBag = typeof(IPropertyBag).GUID;
            object bagObj;
            moniker.BindToStorage(null, null, ref iid_IPropertyBag, out bagObj);

            object val;
            // Missing or unreadable names give null rather than an exception.
            hr = ((IPropertyBag)bagObj).Read("FriendlyName", out val, null);
            Marshal.ReleaseComObject(bagObj);
            if (hr != 0 || val == null)
                return null;

            DsError.ThrowExceptionForHR(hr);
            return val.ToString();
        }

        public static PinDirection GetPinDirection(IPin pin)
        {
            PinDirection result;
            Marshal.ThrowExceptionForHR(pin.QueryDirection(out result));
            return result;
        }

        static bool PinHasMediaType(IPin pin, Guid majorType)
        {
            bool found = false;
            WithMediaTypes(pin, mediaType =>
            {
                if (mediaType.majorType == majorType)
                    found = true;
            });
            return found;
        }

        /// <summary>
        /// The cast requires the pin to support IAMStreamConfig, otherwise it throws. The media
        /// type handed to the action is not freed here, so an action may keep it, as
        /// BuildVideoGrabber does.
        /// </summary>
        public static void WithStreamCaps(
            IPin pin,
            Action<AMMediaType, VideoStreamConfigCaps> action
        )
        {
            // sizeOfCapabilities sets how large the caps buffer must be for each GetStreamCaps
            // call.
            var streamConfig = (IAMStreamConfig)pin;

            int numberOfCapabilities;
            int sizeOfCapabilities;
            DsError.ThrowExceptionForHR(
                streamConfig.GetNumberOfCapabilities(
                    out numberOfCapabilities,
                    out sizeOfCapabilities
                )
            );

            // The buffer is pinned so the driver can write into it. It is freed even if
            // GetStreamCaps or the action throws.
            var configCapsBuf = GCHandle.Alloc(
                new byte[sizeOfCapabilities],
                GCHandleType.Pinned
            );

            try
            {
                for (int i = 0; i < numberOfCapabilities; i++)
                {
                    AMMediaType mediaType;
                    DsError.ThrowExceptionForHR(
                        streamConfig.GetStreamCaps(
                            i,
                            out mediaType,
                            configCapsBuf.AddrOfPinnedObject()
                        )
                    );

                    var configCaps = new VideoStreamConfigCaps();
                    // The one pinned buffer is reused for every index, so configCaps must be
                    // copied out before the next call overwrites it.
                    Marshal.PtrToStructure(configCapsBuf.AddrOfPinnedObject(), configCaps);

                    action(mediaType, configCaps);
                }
            }
            finally
            {
                configCapsBuf.Free();
            }
        }

        /// <summary>
        /// Each media type is freed right after the action returns, so the action must copy
        /// whatever it needs and must not keep the object.
        /// </summary>
        public static void WithMediaTypes(IPin pin, Action<AMMediaType> action)
        {
            IEnumMediaTypes pinEnum = null;
            AMMediaType[] mediaType = new AMMediaType[1];

            IntPtr fetched = IntPtr.Zero;

            try
            {
                DsError.ThrowExceptionForHR(pin.EnumMediaTypes(out pinEnum));

                // Next returns 0 (S_OK) only when it fetched one type; S_FALSE at the end stops
                // the loop.
                while (pinEnum.Next(mediaType.Length, mediaType, fetched) == 0)
                {
                    action(mediaType[0]);
                    DsUtils.FreeAMMediaType(mediaType[0]);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(pinEnum);
                pinEnum = null;
            }
        }

        /// <summary>
        /// Every pin is released after the action, even when the action throws.
        /// </summary>
        static void WithPins(IBaseFilter filter, Action<IPin> action)
        {
            IEnumPins pinEnum;
            IPin[] pins = new IPin[1];

            IntPtr fetched = IntPtr.Zero;

            DsError.ThrowExceptionForHR(filter.EnumPins(out pinEnum));

            try
            {
                while (pinEnum.Next(pins.Length, pins, fetched) == 0)
                {
                    try
                    {
                        action(pins[0]);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(pins[0]);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(pinEnum);
            }
        }
    }
}
