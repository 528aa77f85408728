/*
 * Wraps DirectShow capture data for the rest of the library. AudioBuffer turns one grabbed media
 * sample and its media type into format fields, an optional timestamp and on-demand access to the
 * raw bytes. AudioConfig reads the same wave format from a media type alone. DeviceData holds one
 * capture device's moniker, name, formats, filter and pins. DeviceEnumeration lists the monikers
 * in a filter category and derives a lowercase canonical path from each one, which MediaApi uses
 * as a device key; the path is extended with the wave-in device interface when the moniker's
 * property bag has a WaveInId.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using System.Runtime.InteropServices;
using MediaSources.Win32;
using MediaSources.Win32Helpers;

namespace MediaSources.DirectShowHelpers
{
    /// <summary>
    /// Takes a snapshot of one sample's format and time when it is constructed; the sample's bytes
    /// are reached only through WithData.
    /// </summary>
    internal class AudioBuffer : IAudioBuffer
    {
        public AudioBuffer(IMediaSample sample, AMMediaType mediaType, bool ignoreTimeStamp)
        {
            this.sample = sample;
            // This is the count of valid bytes in the sample, which can be smaller than the
            // sample's allocated buffer.
            NumBytes = sample.GetActualDataLength();

            WaveFormatEx waveFormat = new WaveFormatEx();
            // formatPtr is read as a WaveFormatEx, so the media type must carry a wave format
            // block; PtrToStructure fills the existing object in place.
            Marshal.PtrToStructure(mediaType.formatPtr, waveFormat);
            SamplesPerSecond = waveFormat.nSamplesPerSec;
            BitsPerSample = waveFormat.wBitsPerSample;
            NumChannels = waveFormat.nChannels;

            // When ignoreTimeStamp is true, GetTime is never called, so SampleTime stays null even
            // if the sample has a time.
            if (ignoreTimeStamp)
            {
                SampleTime = null;
            }
            else
            {
                long start, end;
                var result = sample.GetTime(out start, out end);
                // Both codes carry a valid start time; VFW_S_NO_STOP_TIME only means the stop time
                // is missing. DirectShow reference time is in 100-ns units, the same as TimeSpan
                // ticks, so a start of 10,000,000 becomes one second.
                if (result == User32.S_OK || result == User32.VFW_S_NO_STOP_TIME)
                {
                    SampleTime = TimeSpan.FromTicks(start);
                }
                else if (result == User32.VFW_E_SAMPLE_TIME_NOT_SET)
                {
                    SampleTime = null;
                }
                else
                {
                    // ThrowExceptionForHR throws only for failure HRESULTs, so an unlisted success
                    // code leaves SampleTime null.
                    Marshal.ThrowExceptionForHR(result);
                }
            }
        }

        public TimeSpan? SampleTime { get; private set; }
        public int SamplesPerSecond { get; private set; }
        public int BitsPerSample { get; private set; }
        public int NumChannels { get; private set; }
        public int NumBytes { get; private set; }

        /// <summary>
        /// Kept so that WithData can fetch the data pointer after construction.
        /// </summary>
        private IMediaSample sample;

        /// <summary>
        /// Fetches the data pointer afresh on each call and passes it to action; if GetPointer
        /// fails, it throws before action runs.
        /// </summary>
        public void WithData(Action<IntPtr> action)
        {
            IntPtr data;
            DsError.ThrowExceptionForHR(sample.GetPointer(out data));
            action(data);
        }
    }

    /// <summary>
    /// Describes the format of audio samples.
    /// </summary>
    public class AudioConfig
    {
        public int SamplesPerSecond { get; private set; }
        public int BitsPerSample { get; private set; }
        public int NumChannels { get; private set; }

        /// <summary>
        /// Reads the same WaveFormatEx fields as AudioBuffer, with no sample involved.
        /// </summary>
        public AudioConfig(AMMediaType mediaType)
        {
            WaveFormatEx waveFormat = new WaveFormatEx();
            Marshal.PtrToStructure(mediaType.formatPtr, waveFormat);
            SamplesPerSecond = waveFormat.nSamplesPerSec;
            BitsPerSample = waveFormat.wBitsPerSample;
            NumChannels = waveFormat.nChannels;
        }
    }

    internal class DeviceData
    {
        public IMoniker moniker;
        public string friendlyName;
        public VideoStreamFormat[] supportedVideoFormats;
        public IBaseFilter filter;
        public IPin interleavedPin;
        public IPin videoPin;
        public IPin audioPin;
    }

    internal static class DeviceEnumeration
    {
        /// <summary>
        /// Returns a materialised list. The caller owns each moniker and must release it, as
        /// RefreshDevices does.
        /// </summary>
        public static IEnumerable<IMoniker> GetDevicesInCategory(Guid category)
        {
            var monikers = new List<IMoniker>();
            IEnumMoniker enumMoniker;
            var enumDevices = (ICreateDevEnum)new CreateDevEnum();
            DsError.ThrowExceptionForHR(enumDevices.CreateClassEnumerator(category, out enumMoniker, CDef.None));

            // The enumerator comes back null when the category has no devices, and the result is
            // then an empty list.
            if (enumMoniker != null)
            {
                var moniker = new IMoniker[1];
                // Fetches one moniker at a time into the one-element array; S_FALSE marks the end
                // of the enumeration.
                while (enumMoniker.Next(1, moniker, IntPtr.Zero) != User32.S_FALSE)
                {
                    monikers.Add(moniker[0]);
                }
                Marshal.ReleaseComObject(enumMoniker);
            }

            Marshal.ReleaseComObject(enumDevices);

            return monikers;
        }

        /// <summary>
        /// Reads WaveInId from the moniker's property bag and returns null when the read reports
        /// anything but 0.
        /// </summary>
        public static int? GetWaveInId(IMoniker moniker)
        {
            var iid_IPropertyBag = typeof(IPropertyBag).GUID;
            object bagObj;
            object waveInId;

            moniker.BindToStorage(null, null, ref iid_IPropertyBag, out bagObj);
            var bag = (IPropertyBag)bagObj;
            int hr = bag.Read("WaveInId", out waveInId, null);
            // The bag is released before hr is checked, so neither return path keeps a reference
            // to it.
            Marshal.ReleaseComObject(bagObj);

            if (hr != 0)
            {
                return null;
            }

            DsError.ThrowExceptionForHR(hr);

            return (int)waveInId;
        }

        public static string GetCanonicalPath(IMoniker moniker)
        {
            string devicePath;
            moniker.GetDisplayName(null, null, out devicePath);

            // Lowercasing makes keys from separate refreshes compare equal regardless of the case
            // the display name was given in.
            devicePath = devicePath.ToLower();

            var waveInId = GetWaveInId(moniker);
            if (waveInId != null)
            {
                // The interface string is appended with no separator, so the key is the lowercase
                // display name followed directly by the interface path.
                return devicePath + Devices.WaveInQueryDeviceInterface((int)waveInId);
            }

            return devicePath;
        }
    }
}
