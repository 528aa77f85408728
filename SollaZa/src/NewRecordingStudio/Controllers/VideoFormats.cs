/*
 * Filters a capture device's video formats down to those with the lowest compression value, and
 * picks a default among them by width.
 */
using System.Linq;
using System.Collections.Generic;
using SollaZa.NewRecordingStudio.View;
using LorsaRix;
using MediaSources;
using SollaZa.NewRecordingStudio.MediaCapture;

namespace SollaZa.NewRecordingStudio.Controllers
{
    public static class VideoFormats
    {

        /// <summary>
        /// Without a device id, capture is not queried and the result is empty.
        /// </summary>
        public static IEnumerable<VideoStreamFormat> AvailableFormats(Maybe<int> deviceId, Capture2 capture)
        {
            if (!deviceId.HasValue)
                return Enumerable.Empty<VideoStreamFormat>();
            else
                return GetUserVisibleFormats(capture.VideoStreamFormats(deviceId.Value));
        }

        /// <summary>
        /// Keeps every format tied for the lowest Compression; values {0, 0, 2} keep both 0s. Empty
        /// input is returned before Min is taken.
        /// </summary>
        public static IEnumerable<VideoStreamFormat> GetUserVisibleFormats(IEnumerable<VideoStreamFormat> possibleFormats)
        {
            if (!possibleFormats.Any())
                return possibleFormats;
            
            var minCompression = possibleFormats.Select(x => x.Compression).Min();
            return possibleFormats.Where(x => x.Compression == minCompression);
        }

        /// <summary>
        /// Picks the widest user-visible format no wider than 640, or the narrowest one if all are
        /// wider. Widths {320, 640, 1280} give 640, and {1280, 1920} give 1280; empty input gives
        /// null.
        /// </summary>
        public static VideoStreamFormat GetBestFormat(IEnumerable<VideoStreamFormat> possibleFormats)
        {
            if (!possibleFormats.Any())
                return null;

            var result = GetUserVisibleFormats(possibleFormats)
                        .Where(x => x.Width <= 640)
                        .OrderBy(x => x.Width)
                        .LastOrDefault();

            if (result == null)
            {
                result = GetUserVisibleFormats(possibleFormats)
                            .OrderBy(x => x.Width)
                            .First();
            }

            return result;
        }

        /// <summary>
        /// Requires an exact match of both width and height.
        /// </summary>
        public static bool FormatMatchesSize(VideoStreamFormat format, System.Windows.Size size)
        {
            return (format.Width == size.Width) && (format.Height == size.Height);
        }
    }
}
