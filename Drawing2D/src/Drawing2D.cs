/*
 * Declares interfaces for 2D drawing. A factory creates render targets, bitmaps and font faces,
 * and looks up effects by name. A render target draws those bitmaps (optionally through an
 * effect), text and filled rectangles, and copies its pixels out into caller-supplied memory
 * described by a DataBuffer.
 */
using System;
using System.Drawing;

namespace Drawing2D
{
    /// <summary>
    /// Pairs a raw pointer with a size. Copying the struct copies only the pointer, not the memory
    /// behind it.
    /// </summary>
    public struct DataBuffer
    {
        public IntPtr ptr;
        public int size;
        public DataBuffer(IntPtr ptr, int size)
        {
            this.ptr = ptr;
            this.size = size;
        }
    }

    public enum FontWeight
    {
        Normal,
        Bold
    }

    public interface IBitmap : IDisposable
    {
        void SetData(DataBuffer data, int pitch, bool yAxisUpwards);
        int Width { get; }
        int Height { get; }
    }

    public interface IDrawingFactory : IDisposable
    {
        IRenderTarget CreateRenderTarget(int width, int height);
        IBitmap CreateBitmap(int width, int height, ImageFormat format);
        IFontFace CreateFontFace(string fontName, float size, FontWeight weight);

        IEffect GetEffect(string effectName);
    }

    public interface IEffect : IDisposable
    {
        /// <summary>
        /// Effect properties are addressed by name and take either a single float or an array of
        /// floats.
        /// </summary>
        void SetValue(string property, float value);
        void SetValue(string property, float[] value);
    }

    public interface IFontFace : IDisposable
    {
    }

    public interface IRenderTarget : IDisposable
    {
        void BeginDraw();
        void EndDraw();

        void SetClippingRect(Rectangle rect);
        void ClearClippingRect();

        void CopyData(DataBuffer target);
        void CopyToRgb24(DataBuffer target);
        void DrawImage(IBitmap bitmap, RectangleF destinationRect, float angleRadians, float opacity, IEffect effect);

        void DrawText(IFontFace face, string text, Color color, RectangleF bounds, TextAlign alignment, VerticalTextAlign valign);
        SizeF MeasureText(IFontFace face, string text);
        void FillRectangle(RectangleF rectangle, Color color);

        int Width { get; }
        int Height { get; }
    }

    /// <summary>
    /// The values are set explicitly, so their numbers stay fixed if members are reordered.
    /// </summary>
    public enum ImageFormat
    {
        Rgb24 = 0,
        Argb32 = 1,
        Xrgb32 = 2
    }

    public enum TextAlign
    {
        Center,
        Left,
        Right
    }

    public enum VerticalTextAlign
    {
        VCenter,
        Top,
        Bottom
    }
}
