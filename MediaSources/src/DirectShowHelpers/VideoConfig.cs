using System;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace MediaSources.DirectShowHelpers
{
    /// <summary>
    /// Frame geometry taken once from the connection media type, using the same rules as
    /// VideoBuffer.
    /// </summary>
    public class VideoConfig
    {
        public int MediaWidth { get; private set; }
        public int MediaHeight { get; private set; }
        public int XAspect { get; private set; }
        public int YAspect { get; private set; }
        public bool VerticalFlip { get; private set; }

        public VideoConfig(AMMediaType mediaType)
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
            this.XAspect = this.MediaWidth;
            this.YAspect = this.MediaHeight;

            // VideoInfo2 carries a separate picture aspect ratio, for example 16:9 for an
            // anamorphic 720x576 frame.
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
    }
}
