using System;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using MediaSources.Win32;

namespace MediaSources.DirectShowHelpers
{
    /// <summary>
    /// Frame view over a sample that is valid only during the grab callback, because the sample is
    /// released as soon as the handlers return.
    /// </summary>
    class VideoBuffer: IVideoBuffer
    {
        IMediaSample sample;
        AMMediaType mediaType;

        public VideoBuffer(IMediaSample sample, AMMediaType mediaType)
        {
            this.sample = sample;
            this.mediaType = mediaType;
            this.NumBytes = sample.GetSize();

            CalculateSize();

            long s, e;
            var hr = sample.GetTime(out s, out e);

            // Both success codes are accepted. The stop-time-not-set case still has a valid start
            // time.
            if (hr == User32.S_OK || hr == User32.VFW_S_NO_STOP_TIME)
            {
                this.SampleTime = new TimeSpan(s);
            }
            else if (hr == User32.VFW_E_SAMPLE_TIME_NOT_SET)
            {
                // This code means the sample has no timestamp, so callers should use their own
                // clock.
                this.SampleTime = null; // not available
            }
            else
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Reads the format block as a VideoInfoHeader, or for VideoInfo2 takes the bitmap header
        /// and the aspect ratio from the full VideoInfo2.
        /// </summary>
        void CalculateSize()
        {
            var header = new VideoInfoHeader();
            Marshal.PtrToStructure(
                mediaType.formatPtr,
                header
            );

            // VideoInfo2 shares the leading fields, but its bitmap header comes after the interlace,
            // copy-protect, aspect ratio and control fields.
            var bmiHeader = mediaType.formatType.Equals(FormatType.VideoInfo2)
                ? ((VideoInfoHeader2)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader2))).BmiHeader
                : header.BmiHeader;
            int width = bmiHeader.Width;
            int height = bmiHeader.Height;

            // NB: It looks like when a frame is flipped, the BitmapInfoHeader
            // remains unchanged - this hack checks for a zero-size BitmapInfoHeader
            // and falls back to the SrcRect from VideoInfoHeader, which does
            // successfully get flipped.
            if (width == 0 || height == 0)
            {
                width = header.SrcRect.right - header.SrcRect.left;
                height = header.SrcRect.bottom - header.SrcRect.top;
            }

            // If the height is flipped the MSDN states that the origin of the
            // bitmap is the lower-left corner instead of the upper-left corner.
            this.VerticalFlip = height >= 0;

            // Height may be negative, so it's time to take the absolute value.
            height = Math.Abs(height);

            this.MediaWidth = width;
            this.MediaHeight = height;
            // Defaults to the pixel dimensions, for example 640x480, when no picture aspect ratio
            // is given.
            this.XAspect = this.MediaWidth;
            this.YAspect = this.MediaHeight;

            if (mediaType.formatType.Equals(FormatType.VideoInfo2))
            {
                var header2 = new VideoInfoHeader2();
                Marshal.PtrToStructure(
                    mediaType.formatPtr,
                    header2
                );
                this.XAspect = header2.PictAspectRatioX;
                this.YAspect = header2.PictAspectRatioY;
            }
        }

        public TimeSpan? SampleTime {
            get;
            private set;
        }

        public int MediaWidth {
            get;
            private set;
        }
        public int MediaHeight {
            get;
            private set;
        }
        public int XAspect {
            get;
            private set;
        }
        public int YAspect { 
            get;
            private set;
        }
        public int NumBytes { 
            get;
            private set;
        }
        public bool VerticalFlip { 
            get;
            private set;
        }

        /// <summary>
        /// The pointer is valid only inside the action, while the sample has not yet been released.
        /// </summary>
        public void WithData(Action<IntPtr> action)
        {
            IntPtr data;
            DsError.ThrowExceptionForHR(
                this.sample.GetPointer(out data)
            );
            action(data);
        }
    }
}
