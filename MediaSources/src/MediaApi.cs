/*
 * Tracks capture devices and exposes them to callers as numbered video and audio streams that they
 * can watch and listen to. Both the constructor and a device-change notification call
 * RefreshDevices. RefreshDevices compares freshly enumerated monikers with the devices dictionary
 * by canonical path, removes devices that have vanished and adds new ones, and each new device
 * gets a fresh id for each stream kind it has. Listening to a stream builds at most one DirectShow
 * graph per device path, shared by that device's video and audio handlers, and the graph is
 * disposed when its last handler goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using MediaSources.DirectShowHelpers;
using MediaSources.Win32;
using Microsoft.Win32;
using MediaSources.Win32Helpers;
using MediaSources.Utils;

namespace MediaSources
{
    /// <summary>
    /// Describes a capture format with value equality over all five fields, so instances can be
    /// compared or used as keys.
    /// </summary>
    public class VideoStreamFormat
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Compression { get; private set; }
        public double MinFrameRate { get; private set; }
        public double MaxFrameRate { get; private set; }

        public VideoStreamFormat(int width, int height, int compression, double minFrameRate, double maxFrameRate)
        {
            Width = width;
            Height = height;
            Compression = compression;
            MinFrameRate = minFrameRate;
            MaxFrameRate = maxFrameRate;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VideoStreamFormat))
            {
                return false;
            }
            var f = (VideoStreamFormat)obj;
            // Frame rates are compared exactly as doubles, with no tolerance.
            return Width == f.Width && Height == f.Height && Compression == f.Compression && MinFrameRate == f.MinFrameRate && MaxFrameRate == f.MaxFrameRate;
        }

        public override int GetHashCode()
        {
            // Combines the field hashes with XOR, so equal objects hash alike, but swapped values
            // collide: 640x480 and 480x640 with the same remaining fields get the same hash.
            return Width.GetHashCode() ^ Height.GetHashCode() ^ Compression.GetHashCode() ^ MinFrameRate.GetHashCode() ^ MaxFrameRate.GetHashCode();
        }
    }

    public class MediaApi : IDisposable
    {
        /// <summary>
        /// Disposing this handle stops the refresh callback.
        /// </summary>
        private IDisposable deviceNotifyHandle;
        private TextWriter log;

        public MediaApi() : this(TextWriter.Null) {}

        /// <summary>
        /// The notification is registered before the first refresh. A change that arrives in
        /// between only triggers another refresh, which works on differences and so adds nothing
        /// twice.
        /// </summary>
        public MediaApi(TextWriter log)
        {
            this.log = log;
            LogWrite("Initialising MediaApi...");
            deviceNotifyHandle = DeviceNotifyStream.Create(() => { RefreshDevices(); });
            RefreshDevices();
            LogWrite("MediaApi intialisation complete");
        }

        /// <summary>
        /// Ends the device notifications, whose callback would otherwise keep this instance alive.
        /// </summary>
        public void Dispose()
        {
            deviceNotifyHandle.Dispose();
        }

        private void LogWrite(string text)
        {
            log.WriteLine(text);
        }

        /// <summary>
        /// Ids start at 10, only increase and are never reused. For example, a first device with
        /// both kinds of stream gets video id 10 and audio id 11, and the next device starts at 12.
        /// </summary>
        private int nextStreamId = 10;

        /// <summary>
        /// devices maps a canonical path to its device data; graphs holds at most one live graph
        /// per path, shared by video and audio listeners.
        /// </summary>
        private Dictionary<string, DeviceData> devices = new Dictionary<string, DeviceData>();
        private Dictionary<string, ListenerGraph> graphs = new Dictionary<string, ListenerGraph>();

        /// <summary>
        /// Each stream dictionary maps a stream id to a device path. Each listener is an (added,
        /// removed) pair of callbacks.
        /// </summary>
        private Dictionary<int, string> videoStreams = new Dictionary<int, string>();
        private List<Tuple<Action<int>, Action<int>>> videoStreamListeners = new List<Tuple<Action<int>, Action<int>>>();
        private Dictionary<int, string> audioStreams = new Dictionary<int, string>();
        private List<Tuple<Action<int>, Action<int>>> audioStreamListeners = new List<Tuple<Action<int>, Action<int>>>();

        /// <summary>
        /// Looks the id up among video streams first, then audio streams; it returns null for an
        /// unknown id or for a device whose data is null.
        /// </summary>
        public string GetStreamFriendlyName(int streamId)
        {
            string devicePath = null;

            if (videoStreams.ContainsKey(streamId))
            {
                devicePath = videoStreams[streamId];
            }
            else if (audioStreams.ContainsKey(streamId))
            {
                devicePath = audioStreams[streamId];
            }

            if (devicePath != null)
            {
                var data = devices[devicePath];
                if (data != null)
                {
                    return data.friendlyName;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// An unknown id throws ArgumentException before the try. After that, every failure is
        /// swallowed and no dialog appears, including a filter that doesn't implement
        /// ISpecifyPropertyPages and so fails the cast.
        /// </summary>
        public void ShowVideoPropertyPage(int deviceId, IntPtr owner)
        {
            if (!videoStreams.ContainsKey(deviceId))
            {
                throw new ArgumentException("Invalid device id");
            }

            var data = devices[videoStreams[deviceId]];

            try
            {
                ISpecifyPropertyPages pPag = (ISpecifyPropertyPages)data.filter;

                DsCAUUID caGuid;
                caGuid = new DsCAUUID();

                try
                {
                    // Get the IPropertyPages object from the interface
                    int hr = pPag.GetPages(out caGuid);

                    if (hr != 0)
                    {
                        Marshal.ThrowExceptionForHR(hr);
                    }

                    // OleCreatePropertyFrame takes the object by ref, so the interface is held in
                    // an object local.
                    object obj = pPag;

                    // Create and display the OlePropertyFrame
                    hr = Olepro32.OleCreatePropertyFrame(
                        owner,			// Parent window
                        30,				// x (Horizontal position of dialog box, in HiMetric)
                        30,				// y (Vertical position of dialog box, in HiMetric)
                        null,			// Caption for the dialog box
                        1,				// Number of objects (just the filter)
                        ref obj,		// Object pointer
                        caGuid.cElems,	// Number of property pages
                        caGuid.pElems,	// Array of property page CLSIDs
                        0,				// Locale identifier
                        0,				// Reserved
                        IntPtr.Zero		// Reserved
                        );
                }
                finally
                {
                    // Frees the CLSID array that GetPages allocated, even when creating the frame
                    // fails.
                    if (caGuid.pElems != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(caGuid.pElems);
                    }
                }
            }
            catch
            {
                // If any error occurs, just exit
            }
        }

        /// <summary>
        /// Replays every current video id to deviceAdded straight away, then reports later
        /// additions and removals. Disposing the result only unregisters the pair and sends no
        /// removal calls.
        /// </summary>
        public IDisposable ListenForVideoStreams(Action<int> deviceAdded, Action<int> deviceRemoved)
        {
            var listeners = new Tuple<Action<int>, Action<int>>(deviceAdded, deviceRemoved);
            videoStreamListeners.Add(listeners);
            // ToList takes a snapshot of the keys, so a callback that changes videoStreams can't
            // break the enumeration.
            videoStreams.Keys.ToList().ForEach((x) => deviceAdded(x));

            return new ActionDisposable(() =>
            {
                videoStreamListeners.Remove(listeners);
            });
        }

        /// <summary>
        /// Works the same way as ListenForVideoStreams, over the audio stream ids.
        /// </summary>
        public IDisposable ListenForAudioStreams(Action<int> deviceAdded, Action<int> deviceRemoved)
        {
            var listeners = new Tuple<Action<int>, Action<int>>(deviceAdded, deviceRemoved);
            audioStreamListeners.Add(listeners);
            audioStreams.Keys.ToList().ForEach((x) => deviceAdded(x));

            return new ActionDisposable(() =>
            {
                audioStreamListeners.Remove(listeners);
            });
        }

        /// <summary>
        /// Returns an empty array for an unknown id; otherwise it returns the device's own array,
        /// not a copy.
        /// </summary>
        public VideoStreamFormat[] GetSupportedVideoFormats(int streamId)
        {
            VideoStreamFormat[] result = new VideoStreamFormat[0];

            WithVideoDeviceData(streamId, data => result = data.supportedVideoFormats);

            return result;
        }

        /// <summary>
        /// Runs action only when both the id and its device path are known, and does nothing
        /// otherwise.
        /// </summary>
        private void WithVideoDeviceData(int streamId, Action<DeviceData> action)
        {
            if (videoStreams.ContainsKey(streamId))
            {
                var devicePath = videoStreams[streamId];
                if (devices.ContainsKey(devicePath))
                {
                    action(devices[devicePath]);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id or a failed graph build, and otherwise a disposable that
        /// removes this handler. targetFormat and fps take effect only when this call builds the
        /// graph; a later listener on the same device shares the existing graph unchanged.
        /// </summary>
        public IDisposable ListenToVideoStream(int streamId, Action<IVideoBuffer> onFrame, Action onEnd, Action onError, VideoStreamFormat targetFormat, double? fps)
        {
            if (videoStreams.ContainsKey(streamId))
            {
                var devicePath = videoStreams[streamId];

                // Each grabbed sample is wrapped in a new VideoBuffer before it reaches onFrame.
                Action<IMediaSample, AMMediaType> handler = (sample, mediaType) => onFrame(new DirectShowHelpers.VideoBuffer(sample, mediaType));

                // A device that already has a graph, even one built for audio, gets the new
                // handler on that graph.
                if (graphs.ContainsKey(devicePath))
                {
                    // If there is an existing graph, just add a handler.
                    graphs[devicePath].grabHandlers.Add(handler);
                    return new ActionDisposable(() => RemoveVideoHandler(devicePath, handler));
                }
                else
                {
                    var data = devices[devicePath];

                    if (data != null)
                    {
                        // Otherwise add a video graph.
                        ListenerGraph g;
                        try
                        {
                            // Converts fps to a frame duration in 100-ns ticks. For fps 30,
                            // 10,000,000 / 30 = 333,333.33, which the long cast truncates to
                            // 333,333; a null fps passes null.
                            var frameRateTicks = fps == null ? null : (long?)(10000000 / fps);
                            g = GraphBuilder.BuildGraph(data.filter, data.interleavedPin, data.videoPin, data.audioPin, targetFormat, frameRateTicks);
                        }
                        catch (Exception)
                        {
                            // A failed build leaves graphs unchanged, so a later call tries again
                            // from scratch.
                            MessageBox.Show("An error occurred connecting to camera. The camera may be in use by another application.");
                            return null;
                        }
                        // The graph is registered under the path, so the device's other stream
                        // kind reuses it instead of building a second one.
                        graphs.Add(devicePath, g);
                        g.grabHandlers.Add(handler);
                        return new ActionDisposable(() => RemoveVideoHandler(devicePath, handler));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Works like ListenToVideoStream, but builds with no target format or frame rate, and a
        /// failed build returns null without a message.
        /// </summary>
        public IDisposable ListenToAudioStream(int streamId, Action<IAudioBuffer> onSample, Action onEnd, Action onError)
        {
            if (audioStreams.ContainsKey(streamId))
            {
                var devicePath = audioStreams[streamId];

                // The graph supplies ignoreTimeStamp with each sample, and the handler passes it
                // on to AudioBuffer.
                Action<IMediaSample, AMMediaType, bool> handler =
                    (sample, mediaType, ignoreTimeStamp) => onSample(new AudioBuffer(sample, mediaType, ignoreTimeStamp));

                if (graphs.ContainsKey(devicePath))
                {
                    // If there is an existing graph, just add a handler.
                    graphs[devicePath].audioGrabHandlers.Add(handler);
                    return new ActionDisposable(() => RemoveAudioHandler(devicePath, handler));
                }
                else
                {
                    var data = devices[devicePath];

                    if (data != null)
                    {
                        // Otherwise add an audio graph.
                        ListenerGraph g;
                        try
                        {
                            g = GraphBuilder.BuildGraph(data.filter, data.interleavedPin, data.videoPin, data.audioPin, null, null);
                        }
                        catch
                        {
                            return null;
                        }
                        graphs.Add(devicePath, g);
                        g.audioGrabHandlers.Add(handler);
                        return new ActionDisposable(() => RemoveAudioHandler(devicePath, handler));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Post-increment returns the current id and then advances the counter.
        /// </summary>
        private int AllocStreamId()
        {
            return nextStreamId++;
        }

        /// <summary>
        /// Paths present both before and after a refresh are left untouched, so those devices keep
        /// their stream ids and graphs. Removals run before additions. Two monikers with the same
        /// canonical path would make ToDictionary throw, and the whole refresh would then stop.
        /// </summary>
        private void RefreshDevices()
        {
            LogWrite("Starting device refresh...");

            var videoMonikers = DeviceEnumeration.GetDevicesInCategory(FilterCategory.VideoInputDevice);
            var audioMonikers = DeviceEnumeration.GetDevicesInCategory(FilterCategory.AudioInputDevice);

            LogWrite("DirectShow reports " + videoMonikers.Count() + " video devices");
            LogWrite("DirectShow reports " + audioMonikers.Count() + " audio devices");

            // Create map of monikers.
            var newDeviceDictionary = videoMonikers.Union(audioMonikers)
                .ToDictionary(x => DeviceEnumeration.GetCanonicalPath(x), x => x);

            // Figure the keys of new, removed, and existing devices.
            var addedDevices = newDeviceDictionary.Keys.Except(devices.Keys).ToList();
            // Except works on path strings, so a device whose canonical path changes is treated as
            // one removal plus one addition.
            var removedDevices = devices.Keys.Except(newDeviceDictionary.Keys).ToList();

            // Process removed devices first.
            removedDevices.ForEach(x => DoRemoveDevice(x));

            // Then added devices.
            addedDevices.ForEach(x => DoAddDevice(x, newDeviceDictionary[x]));

            // Release all COM references in the dictionary.
            newDeviceDictionary.Values.ToList().ForEach(x => Marshal.ReleaseComObject(x));
        }

        /// <summary>
        /// Swallows every failure. devices.Add runs directly after MakeDeviceData, so a later throw
        /// still leaves the path registered, possibly with no streams, until a later refresh sees
        /// it gone. A path already present throws in Add and is skipped.
        /// </summary>
        private void DoAddDevice(string path, IMoniker moniker)
        {
            try
            {
                var data = DeviceHelpers.MakeDeviceData(moniker);
                devices.Add(path, data);

                LogWrite("Begin adding device " + path);
                LogWrite("device streams  v: " + ((data.videoPin != null).ToString()) + "  a: " + ((data.audioPin != null).ToString()) + "  i: " + ((data.interleavedPin != null).ToString()));

                // A device can get a video id, an audio id or both. Listeners are called after the
                // id is in its dictionary, so they can query it straight away.
                if (DeviceHelpers.HasVideoStream(data))
                {
                    int streamId = AllocStreamId();
                    videoStreams.Add(streamId, path);
                    videoStreamListeners.ForEach(x => x.Item1(streamId));
                }

                if (DeviceHelpers.HasAudioStream(data))
                {
                    int streamId = AllocStreamId();
                    audioStreams.Add(streamId, path);
                    audioStreamListeners.ForEach(x => x.Item1(streamId));
                }
            }
            catch { }
        }

        /// <summary>
        /// After the handler is removed, the graph is disposed if it has no handlers of either kind
        /// left; with no graph for the path, the call does nothing.
        /// </summary>
        private void RemoveVideoHandler(string path, Action<IMediaSample, AMMediaType> actionToRemove)
        {
            if (graphs.ContainsKey(path))
            {
                graphs[path].grabHandlers.Remove(actionToRemove);
                DisposeIfNeeded(path);
            }
        }

        private void RemoveAudioHandler(string path, Action<IMediaSample, AMMediaType, bool> actionToRemove)
        {
            if (graphs.ContainsKey(path))
            {
                graphs[path].audioGrabHandlers.Remove(actionToRemove);
                DisposeIfNeeded(path);
            }
        }

        /// <summary>
        /// A graph stays alive while any video or audio handler remains on it.
        /// </summary>
        private void DisposeIfNeeded(string path)
        {
            if (graphs.ContainsKey(path))
            {
                var g = graphs[path];
                if (g.grabHandlers.Count == 0 && g.audioGrabHandlers.Count == 0)
                {
                    ForceDisposeGraph(path);
                }
            }
        }

        /// <summary>
        /// Disposes the graph whatever handlers remain; it is used both on device removal and when
        /// a graph is left empty.
        /// </summary>
        private void ForceDisposeGraph(string path)
        {
            if (graphs.ContainsKey(path))
            {
                GraphBuilder.DisposeGraph(graphs[path]);
                graphs.Remove(path);
            }
        }

        /// <summary>
        /// Drops the device, disposes its graph and device data, then notifies removal listeners. A
        /// listener's disposable used later finds no graph for the path and does nothing.
        /// </summary>
        private void DoRemoveDevice(string path)
        {
            LogWrite("Removing device " + path);
            if (devices.ContainsKey(path))
            {
                var data = devices[path];
                devices.Remove(path);
                ForceDisposeGraph(path);
                // A device with no usable output pin is kept with null data.
                if (data != null)
                    DeviceHelpers.DisposeDeviceData(data);

                // Remove any associated video stream.
                if (videoStreams.Any(x => x.Value == path))
                {
                    // DoAddDevice gives each path at most one stream of each kind, so First finds
                    // the only matching id.
                    var streamId = videoStreams.First(x => x.Value == path).Key;
                    videoStreams.Remove(streamId);
                    videoStreamListeners.ForEach(x => x.Item2(streamId));
                }
                // Remove any associated audio stream.
                if (audioStreams.Any(x => x.Value == path))
                {
                    var streamId = audioStreams.First(x => x.Value == path).Key;
                    audioStreams.Remove(streamId);
                    audioStreamListeners.ForEach(x => x.Item2(streamId));
                }
            }
        }
    }
}
