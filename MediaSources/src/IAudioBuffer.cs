using System;

namespace MediaSources
{
    public interface IAudioBuffer
    {
        /// <summary>
        /// The absolute time this sample arrived as far as the media source
        /// is concerned.
        /// 
        /// This value will represent a relative time unless MediaSource.IsFileSource
        /// is true.
        /// 
        /// If this value is null, then the media source was unable to provide a
        /// timestamp for this sample. In this case, the best we can do is use
        /// our own clock to figure out when this sample arrived.
        /// </summary>
        TimeSpan? SampleTime { get; }
        /// <summary>
        /// These describe the PCM format of the data: rate in Hz, sample width in bits and channel
        /// count.
        /// </summary>
        int SamplesPerSecond { get; }
        int BitsPerSample { get; }
        int NumChannels { get; }
        int NumBytes { get; }

        void WithData(Action<IntPtr> action);
    }
}
