using System;

namespace MediaSources
{
    public interface IVideoBuffer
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
        /// Height is always non-negative; row order is given by VerticalFlip.
        /// </summary>
        int MediaWidth { get; }
        int MediaHeight { get; }
        int XAspect { get; }
        int YAspect { get; }
        bool VerticalFlip { get; }
        int NumBytes { get; }

        /// <summary>
        /// The data pointer is valid only during the action.
        /// </summary>
        void WithData(Action<IntPtr> action);
    }
}
