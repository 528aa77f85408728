using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SollaZa.Model.Document
{
    /// <summary>
    /// A slide background: a picture and its critical region, the part (in picture pixels) that
    /// must always be seen and that symbol positions are measured against. A view of any aspect
    /// shows the largest part of the picture of that aspect around the critical region.
    /// </summary>
    public class MapBackdrop
    {
        private System.Drawing.Bitmap gdiSource;
        // The 4:3 ImageSource for the editor, made on first use; typed object so that the model
        // also loads where WPF is missing (the tests under Mono).
        private object image4to3;

        // This constructor comes first: Mono matches a constructor call against them in order, and
        // reading the WPF one's signature fails where WPF is missing (the tests).
        public MapBackdrop(System.Drawing.Bitmap image, Rect criticalRegion, string name)
        {
            gdiSource = image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb ? image : DrawingUtil.To32bpp(image);
            CriticalRegion = criticalRegion;
            Name = name;
        }

        /// <summary>
        /// Every caller passes false for the last argument, and nothing reads it.
        /// </summary>
        public MapBackdrop(BitmapSource image, Rect criticalRegion, string name, bool flag)
            : this(image.ToBitmap(), criticalRegion, name)
        {
        }

        public string Name { get; private set; }
        public string Category { get; set; }
        public Rect CriticalRegion { get; private set; }

        /// <summary>
        /// The picture, 32 bits per pixel.
        /// </summary>
        public System.Drawing.Bitmap GDISource
        {
            get { return gdiSource; }
        }

        /// <summary>
        /// The part of GDISource, in its pixels, that a view of the given aspect (width / height)
        /// shows: the critical region widened or heightened to that aspect around its centre,
        /// shrunk to the largest such part when the picture is too small, and kept inside it.
        /// </summary>
        public Int32Rect GetGDIRegionForAspect(float aspect)
        {
            int imageWidth = gdiSource.Width;
            int imageHeight = gdiSource.Height;
            Rect critical = CriticalRegion;

            double width = critical.Width;
            double height = critical.Height;
            if (width / height < aspect)
            {
                width = height * aspect;
            }
            else
            {
                height = width / aspect;
            }
            if (width > imageWidth)
            {
                width = imageWidth;
                height = width / aspect;
            }
            if (height > imageHeight)
            {
                height = imageHeight;
                width = height * aspect;
            }

            int w = Math.Max(1, Math.Min(imageWidth, (int)Math.Round(width)));
            int h = Math.Max(1, Math.Min(imageHeight, (int)Math.Round(height)));
            int x = (int)Math.Round(critical.X + critical.Width / 2.0 - w / 2.0);
            int y = (int)Math.Round(critical.Y + critical.Height / 2.0 - h / 2.0);
            x = Math.Max(0, Math.Min(imageWidth - w, x));
            y = Math.Max(0, Math.Min(imageHeight - h, y));
            return new Int32Rect(x, y, w, h);
        }

        /// <summary>
        /// Where the critical region lies in a view of this size that shows the picture's region
        /// for the view's aspect stretched over the whole view.
        /// </summary>
        public Rect CriticalRegionForView(Size viewSize)
        {
            if (viewSize.Width <= 0 || viewSize.Height <= 0)
            {
                return new Rect(0, 0, 0, 0);
            }

            Int32Rect region = GetGDIRegionForAspect((float)(viewSize.Width / viewSize.Height));
            double scaleX = viewSize.Width / region.Width;
            double scaleY = viewSize.Height / region.Height;
            Rect critical = CriticalRegion;
            return new Rect((critical.X - region.X) * scaleX, (critical.Y - region.Y) * scaleY,
                critical.Width * scaleX, critical.Height * scaleY);
        }

        /// <summary>
        /// The picture's 4:3 region, as the editor shows it.
        /// </summary>
        public ImageSource GetImage4to3()
        {
            if (image4to3 == null)
            {
                Int32Rect region = GetGDIRegionForAspect(4f / 3f);
                using (System.Drawing.Bitmap part = gdiSource.Clone(new System.Drawing.Rectangle(region.X, region.Y, region.Width, region.Height), gdiSource.PixelFormat))
                {
                    image4to3 = DrawingUtil.ToBitmapSource(part);
                }
            }
            return (ImageSource)image4to3;
        }
    }
}
