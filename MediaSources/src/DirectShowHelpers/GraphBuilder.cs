/*
 * Assembles and starts a DirectShow capture graph for one device. BuildGraph adds the capture
 * filter, then either routes an interleaved pin through a DV splitter into one video and one audio
 * grabber, or attaches grabbers to separate video and audio pins. Each grabber's callback fans
 * samples out to the handler lists on the returned ListenerGraph, and each grabber records the
 * negotiated format as VideoConfig or AudioConfig. The graph runs with no reference clock.
 * DisposeGraph releases the native grabber and the graph, but not the capture filter passed in.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using MediaSources.Utils;

namespace MediaSources.DirectShowHelpers
{
    static class GraphBuilder
    {
        /// <param name="interleavedPin">
        /// If not null, then all other pin/pins will not be used.
        /// </param>
        /// <param name="videoPin">
        /// The pin related to the video feed.
        /// This argument specifies which format we should request
        /// from the device.
        /// </param>
        /// <param name="audioPin">
        /// The pin related to the audio feed. There is no input related
        /// to specifying the audio format at this time.
        /// </param>
        public static ListenerGraph BuildGraph(
            IBaseFilter captureSource,
            IPin interleavedPin,
            IPin videoPin,
            IPin audioPin,
            VideoStreamFormat videoFormat,
            long? frameInterval
        )
        {
            if (interleavedPin == null && videoPin == null && audioPin == null)
                throw new ArgumentException("At least one pin must be non-null");

            var ret = new ListenerGraph();
            ret.captureSource = captureSource;

            // mediaControl and mediaFilter are casts of the same graph object, so releasing
            // graphBuilder in DisposeGraph covers all three.
            ret.graphBuilder = (IGraphBuilder)new FilterGraph();
            ret.mediaControl = (IMediaControl)ret.graphBuilder;
            ret.mediaFilter = (IMediaFilter)ret.graphBuilder;
            try
            {
                DsError.ThrowExceptionForHR(
                    ret.graphBuilder.AddFilter(ret.captureSource, "")
                );

                if (interleavedPin != null)
                {
                    BuildInterleavedGrabber(ret, interleavedPin, videoFormat, frameInterval);
                }
                else
                {
                    if (videoPin != null)
                    {
                        BuildVideoGrabber(ret, videoPin, videoFormat, frameInterval);
                    }

                    if (audioPin != null)
                    {
                        BuildAudioGrabber(ret, audioPin);
                    }
                }

                // With no sync source, the graph has no reference clock and samples pass through
                // as soon as they arrive, without waiting on timestamps.
                DsError.ThrowExceptionForHR(ret.mediaFilter.SetSyncSource(null));
                DsError.ThrowExceptionForHR(ret.mediaControl.Run());
            }
            catch
            {
                // A graph that fails to build is released, and with it the filters added to it.
                DisposeGraph(ret);
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Releases the raw grabber pointer from CreateSampleGrabberEx and the graph. The capture
        /// filter belongs to whoever passed it in.
        /// </summary>
        public static void DisposeGraph(ListenerGraph graph)
        {
            if (graph.grabber != IntPtr.Zero)
                Marshal.Release(graph.grabber);
            if (graph.graphBuilder != null)
                Marshal.ReleaseComObject(graph.graphBuilder);
        }

        /// <summary>
        /// Inserts a DV splitter between the interleaved pin and the grabbers, so video and audio
        /// arrive on separate pins.
        /// </summary>
        static void BuildInterleavedGrabber(ListenerGraph graph, IPin interleavedPin, VideoStreamFormat videoFormat, long? frameInterval)
        {
            var dvSplitter = (IDVSplitter)new DVSplitter();
            var dvSplitterFilter = (IBaseFilter)dvSplitter;

            IPin splitterInPin = DeviceHelpers.GetPin(dvSplitterFilter, 0, PinDirection.Input);
            IPin splitterVideoOutPin = null;
            IPin splitterAudioOutPin = null;

            // DV streams seem to send garbage audio timestamps
            graph.ignoreAudioTimestamp = true;
            try
            {
                DsError.ThrowExceptionForHR(graph.graphBuilder.AddFilter(dvSplitterFilter, "DV Splitter"));
                DsError.ThrowExceptionForHR(graph.graphBuilder.Connect(interleavedPin, splitterInPin));
                // The splitter's output pins are looked up only after its input is connected,
                // because it creates them on connection. Output 0 feeds video and output 1 feeds
                // audio.
                splitterVideoOutPin = DeviceHelpers.GetPin(dvSplitterFilter, 0, PinDirection.Output);
                splitterAudioOutPin = DeviceHelpers.GetPin(dvSplitterFilter, 1, PinDirection.Output);

                BuildVideoGrabber(graph, splitterVideoOutPin, videoFormat, frameInterval);
                BuildAudioGrabber(graph, splitterAudioOutPin);
            }
            finally
            {
                // Only the local references are released here; the graph keeps its own reference
                // to the splitter it was given.
                if (splitterVideoOutPin != null)
                    Marshal.ReleaseComObject(splitterVideoOutPin);
                if (splitterAudioOutPin != null)
                    Marshal.ReleaseComObject(splitterAudioOutPin);
                if (splitterInPin != null)
                    Marshal.ReleaseComObject(splitterInPin);
                if (dvSplitter != null)
                    Marshal.ReleaseComObject(dvSplitter);
            }
        }

        static bool IsDV(IPin pin)
        {
            var isDv = false;

            DeviceHelpers.WithMediaTypes(pin, type =>
            {
                if (
                    type.subType.Equals(MediaSubType.DVSD) ||
                    type.subType.Equals(MediaSubType.dvhd) ||
                    type.subType.Equals(MediaSubType.dvsl)
                )
                    isDv = true;
            });

            return isDv;
        }

        /// <summary>
        /// The grabber's sample callback forwards each audio sample, with the best known media
        /// type, to every handler in audioGrabHandlers.
        /// </summary>
        static void BuildAudioGrabber(
            ListenerGraph graph,
            IPin audioPin
        )
        {
            var audioGrabberNative = (ISampleGrabber)new SampleGrabber();
            var audioGrabber = (IBaseFilter)audioGrabberNative;
            ConfigureAudioGrabber(audioGrabberNative);

            // The lambda captures this variable, not its current value, so reassigning it after
            // connection changes what later callbacks fall back to.
            AMMediaType fallbackMediaType = new AMMediaType();
            var cb = new SGCallback((double time, IMediaSample sample) =>
            {
                var mediaType = new AMMediaType();
                // A sample carries a media type only when the format changes; otherwise this comes
                // back null and the last seen type is kept.
                DsError.ThrowExceptionForHR(sample.GetMediaType(out mediaType));

                if (mediaType != null)
                    graph.latestAudioMediaType = mediaType;

                if (graph.latestAudioMediaType == null)
                    graph.latestAudioMediaType = fallbackMediaType;

                foreach (var p in graph.audioGrabHandlers)
                {
                    p(sample, graph.latestAudioMediaType, graph.ignoreAudioTimestamp);
                }
                // The sample is released after all handlers return, so a handler must not hold on
                // to it.
                Marshal.ReleaseComObject(sample);
                return 0;
            });
            // Mode 0 selects SampleCB, which receives the IMediaSample; BufferCB is not used.
            DsError.ThrowExceptionForHR(audioGrabberNative.SetCallback(cb, 0));

            // Add a reference so that we can clean it up later on manually
            graph.audioCBRef = cb;

            var inPin = DeviceHelpers.GetPin(audioGrabber, 0, PinDirection.Input);

            // Set a high audio latency on the capture pin
            // Explanation from VLC source:
            //    // We force our own allocator with 50 ms of latency
            //    // because direct show will try to use a buffer size
            //    // that give us ~500 ms
            try
            {
                // A failure to suggest buffer sizes is ignored, and the pin keeps its default
                // buffering.
                SetAudioLatency(audioPin, 50);
            }
            catch { }

            try
            {
                DsError.ThrowExceptionForHR(graph.graphBuilder.AddFilter(audioGrabber, ""));
                DsError.ThrowExceptionForHR(graph.graphBuilder.Connect(audioPin, inPin));

                // Obtain negotiated media type
                var negotiatedAudioMediaType = new AMMediaType();
                DsError.ThrowExceptionForHR(
                    audioPin.ConnectionMediaType(negotiatedAudioMediaType)
                );

                // Save audio configuration for use with this graph
                graph.audioConfig = new AudioConfig(negotiatedAudioMediaType);

                // Use this negotiated media type just in case we fail to obtain one from IMediaSample::GetMediaType
                fallbackMediaType = negotiatedAudioMediaType;
            }
            finally
            {
                Marshal.ReleaseComObject(inPin);
            }
        }

        /// <summary>
        /// Suggests a buffer of bufferSizeMilliseconds of audio. For 48 kHz 16-bit stereo,
        /// nAvgBytesPerSec is 192000, so 50 ms gives 9600 bytes. Formats other than WaveEx get no
        /// suggestion.
        /// </summary>
        static void SetAudioLatency(IPin audioCapturePin, int bufferSizeMilliseconds)
        {
            var audioStreamConfig = (IAMStreamConfig)audioCapturePin;
            var audioBufferNego = (IAMBufferNegotiation)audioCapturePin;

            AMMediaType format;
            DsError.ThrowExceptionForHR(audioStreamConfig.GetFormat(out format));
            try
            {
                if (format.formatType == FormatType.WaveEx)
                {
                    var wfx = new WaveFormatEx();
                    Marshal.PtrToStructure(format.formatPtr, wfx);
                    int bufferSizeInBytes = wfx.nAvgBytesPerSec * bufferSizeMilliseconds / 1000;
                    var props = new AllocatorProperties();
                    // -1 leaves the buffer count, alignment and prefix to the pin.
                    props.cBuffers = -1;
                    props.cbBuffer = bufferSizeInBytes; // bytes per buffer
                    props.cbAlign = -1;
                    props.cbPrefix = -1;
                    DsError.ThrowExceptionForHR(
                        audioBufferNego.SuggestAllocatorProperties(props)
                    );
                }
            }
            finally
            {
                DsUtils.FreeAMMediaType(format);
            }
        }

        /// <summary>
        /// Limits the grabber's input to PCM audio with a WaveFormatEx block, so the upstream
        /// connection must deliver PCM.
        /// </summary>
        static void ConfigureAudioGrabber(
            ISampleGrabber sampleGrabber
        )
        {
            var mediaType = new AMMediaType();
            mediaType.majorType = MediaType.Audio;
            mediaType.subType = MediaSubType.PCM;
            mediaType.formatType = FormatType.WaveEx;

            DsError.ThrowExceptionForHR(sampleGrabber.SetMediaType(mediaType));
            DsUtils.FreeAMMediaType(mediaType);
            mediaType = null;

            // Don't use the buffer callback mechanism, because I suspect that
            // we don't need to deal with buffering and it will be more
            // performant to avoid it.
            DsError.ThrowExceptionForHR(sampleGrabber.SetBufferSamples(false));
        }

        /// <summary>
        /// When a format is requested, the code takes the last VideoInfo capability with matching
        /// width, height and compression. It applies the frame interval to it, for example 333333
        /// for about 30 fps, then sets it on the pin.
        /// </summary>
        static void BuildVideoGrabber(
            ListenerGraph graph,
            IPin videoPin,
            VideoStreamFormat videoFormat,
            long? frameInterval
        )
        {
            int hr;

            try
            {
                if (videoFormat != null)
                {
                    AMMediaType selectedMediaType = null;

                    // Find media type that matches
                    DeviceHelpers.WithStreamCaps(
                        videoPin,
                        (mediaType, configCaps) =>
                        {
                            if (mediaType.formatType == FormatType.VideoInfo)
                            {
                                var header = new VideoInfoHeader();
                                Marshal.PtrToStructure(mediaType.formatPtr, header);

                                if (
                                    header.BmiHeader.Width == videoFormat.Width &&
                                    header.BmiHeader.Height == videoFormat.Height &&
                                    header.BmiHeader.Compression == videoFormat.Compression
                                )
                                {
                                    selectedMediaType = mediaType;
                                }
                            }
                        }
                    );

                    if (selectedMediaType != null)
                    {
                        if (frameInterval.HasValue)
                        {
                            if (selectedMediaType.formatType == FormatType.VideoInfo)
                            {
                                var header = new VideoInfoHeader();
                                Marshal.PtrToStructure(selectedMediaType.formatPtr, header);
                                header.AvgTimePerFrame = frameInterval.Value;
                                Marshal.StructureToPtr(header, selectedMediaType.formatPtr, false);
                            }
                        }

                        var streamConfig = (IAMStreamConfig)videoPin;
                        // The HRESULT of SetFormat is not checked, so a rejected format leaves the
                        // pin's current format.
                        streamConfig.SetFormat(selectedMediaType);
                    }
                }
            }
            catch { }

            graph.grabber = GrabberEx.CreateSampleGrabberEx(out hr);
            Marshal.ThrowExceptionForHR(hr);

            // The callback function implicitly adds a reference (on the unmanaged
            // object), so the handler can be punted.
            graph.internalCallbackRef = (sample, mediaType) =>
            {
                // Handlers run over a snapshot copy, so a handler list changed during a callback
                // does not break this loop.
                foreach (var handler in graph.grabHandlers.ToList())
                    handler(sample, mediaType);
                Marshal.ReleaseComObject(sample);
                return 0;
            };
            GrabberEx.GrabberExSetCallback(graph.grabber, graph.internalCallbackRef);

            // The wrapper shares the native object with graph.grabber, which DisposeGraph releases
            // separately.
            var boxedGrabber = (IBaseFilter)Marshal.GetObjectForIUnknown(graph.grabber);
            var grabberInPin = DeviceHelpers.GetPin(boxedGrabber, 0, PinDirection.Input);
            try
            {
                hr = graph.graphBuilder.AddFilter(boxedGrabber, "");
                DsError.ThrowExceptionForHR(hr);
                hr = graph.graphBuilder.Connect(videoPin, grabberInPin);
                DsError.ThrowExceptionForHR(hr);

                var connectedMediaType = new AMMediaType();
                hr = videoPin.ConnectionMediaType(connectedMediaType);
                DsError.ThrowExceptionForHR(hr);

                // The format actually negotiated on connection, not the requested one, defines the
                // video configuration.
                graph.videoConfig = new VideoConfig(connectedMediaType);
            }
            finally
            {
                Marshal.ReleaseComObject(grabberInPin);
            }
        }
    }
}
