using Drawing2D;

namespace SollaZa.Rendering2
{
    /// <summary>
    /// Keeps a bitmap or render target while its size still fits, and replaces it otherwise.
    /// </summary>
    public static class SizeHelpers
    {
        public static IBitmap EnsureBitmapSize(IDrawingFactory factory, IBitmap existing, int width, int height, ImageFormat format)
        {
            // Only width and height are compared, so an existing bitmap of another format is
            // reused.
            if (existing != null)
            {
                if (existing.Width == width && existing.Height == height)
                    return existing;
                // The old bitmap is disposed here. Callers must keep only the returned reference.
                existing.Dispose();
            }
            return factory.CreateBitmap(width, height, format);
        }

        public static IRenderTarget EnsureRenderTargetSize(IDrawingFactory factory, IRenderTarget existing, int width, int height)
        {
            if (existing != null)
            {
                if (existing.Width == width && existing.Height == height)
                    return existing;
                // The old target is disposed here. Callers must keep only the returned reference.
                existing.Dispose();
            }
            return factory.CreateRenderTarget(width, height);
        }
    }
}
