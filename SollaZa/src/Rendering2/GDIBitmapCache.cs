using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Drawing2D;

namespace SollaZa.Rendering2
{
    /// <summary>
    /// Uploads each GDI bitmap once and hands back the same drawing bitmap for it afterwards.
    /// </summary>
    public class GDIBitmapCache
    {
        IDrawingFactory factory;
        /// <summary>
        /// Keyed by Bitmap reference, since Bitmap keeps reference equality. Pixels changed after
        /// the first call are not uploaded again.
        /// </summary>
        Dictionary<Bitmap, IBitmap> bitmaps = new Dictionary<Bitmap, IBitmap>();

        public GDIBitmapCache(IDrawingFactory factory)
        {
            this.factory = factory;
        }

        public IBitmap Get(Bitmap source)
        {
            IBitmap result;
            if (!bitmaps.TryGetValue(source, out result))
            {
                result = factory.CreateBitmap(source.Width, source.Height, Drawing2D.ImageFormat.Argb32);
                // LockBits in Format32bppArgb converts other source formats, so the copied data
                // matches Argb32.
                BitmapData bd = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    result.SetData(new DataBuffer(bd.Scan0, bd.Stride * bd.Height), bd.Stride, false);
                }
                finally
                {
                    // Unlocked even if SetData throws. The entry is added only after a successful
                    // upload.
                    source.UnlockBits(bd);
                }
                bitmaps.Add(source, result);
            }
            return result;
        }
    }
}
