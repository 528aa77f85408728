// Stand-in for Apitron.PDF.Rasterizer's Document, Page and page collection: the PDF is read
// from the stream and each page is rendered by Docnet.Core (PDFium) into a System.Drawing.Bitmap.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using Apitron.PDF.Rasterizer.Configuration;

namespace Apitron.PDF.Rasterizer
{
    public class Document
    {
        public PageCollection Pages { get; private set; }

        public Document(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            Pages = new PageCollection(buffer.ToArray());
        }
    }

    public class PageCollection
    {
        private readonly Page[] pages;

        internal PageCollection(byte[] pdf)
        {
            using (IDocReader reader = DocLib.Instance.GetDocReader(pdf, new PageDimensions(1.0)))
            {
                pages = new Page[reader.GetPageCount()];
                for (int i = 0; i < pages.Length; i++)
                {
                    using (IPageReader pageReader = reader.GetPageReader(i))
                    {
                        pages[i] = new Page(pdf, i, pageReader.GetPageWidth(), pageReader.GetPageHeight());
                    }
                }
            }
        }

        public int Count { get { return pages.Length; } }

        public Page this[int index] { get { return pages[index]; } }
    }

    public class Page
    {
        private readonly byte[] pdf;
        private readonly int index;

        internal Page(byte[] pdf, int index, double width, double height)
        {
            this.pdf = pdf;
            this.index = index;
            Width = width;
            Height = height;
        }

        /// <summary>Page size in points.</summary>
        public double Width { get; private set; }
        public double Height { get; private set; }

        /// <summary>Renders the page scaled into width x height pixels on a white background.</summary>
        public Bitmap Render(int width, int height, RenderingSettings settings, object progress)
        {
            double scale = Math.Min(width / Width, height / Height);
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (IDocReader reader = DocLib.Instance.GetDocReader(pdf, new PageDimensions(scale)))
            using (IPageReader pageReader = reader.GetPageReader(index))
            {
                byte[] bgra = pageReader.GetImage(new NaiveTransparencyRemover(255, 255, 255));
                int srcWidth = pageReader.GetPageWidth();
                int rows = Math.Min(height, pageReader.GetPageHeight());
                int rowBytes = Math.Min(width, srcWidth) * 4;
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < rows; y++)
                    {
                        Marshal.Copy(bgra, y * srcWidth * 4, data.Scan0 + y * data.Stride, rowBytes);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
            return bitmap;
        }
    }
}
