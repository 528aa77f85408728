/*
 * Holds the state of one running capture graph. That state includes the COM objects to release
 * later, references that keep callbacks alive, the negotiated video and audio formats, and the
 * handler lists that the grabber callbacks invoke for each sample.
 */
using System;
using System.Collections.Generic;
using DirectShowLib;

namespace MediaSources.DirectShowHelpers
{
    class ListenerGraph
    {
        public IGraphBuilder graphBuilder;
        public IMediaControl mediaControl;
        public IMediaFilter mediaFilter;
        public IBaseFilter captureSource;
        /// <summary>
        /// Raw COM pointer from CreateSampleGrabberEx, released in DisposeGraph.
        /// </summary>
        public IntPtr grabber;
        public GrabberExCallback internalCallbackRef;
        /// <summary>
        /// Keeps the audio SGCallback reachable while the grabber may call it.
        /// </summary>
        public Object audioCBRef;
        /// <summary>
        /// Last media type seen on an audio sample, or the negotiated type if none has been seen
        /// yet.
        /// </summary>
        public AMMediaType latestAudioMediaType;
        public VideoConfig videoConfig;
        public AudioConfig audioConfig;
        public bool ignoreAudioTimestamp;

        public List<Action<
            IMediaSample,
            AMMediaType
        >> grabHandlers = new List<Action<
            IMediaSample,
            AMMediaType
        >>();

        /// <summary>
        /// The bool tells each handler whether to ignore audio timestamps; it is set for DV
        /// sources.
        /// </summary>
        public List<Action<
            IMediaSample,
            AMMediaType,
            bool
        >> audioGrabHandlers = new List<Action<
            IMediaSample,
            AMMediaType,
            bool
        >>();
    }
}
