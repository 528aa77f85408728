using System;
using System.Drawing;
using Drawing2D;
using SollaZa.Model.Document;
using WeatherMap;

namespace SollaZa.Rendering2
{
    /// <summary>
    /// Draws the project's watermark, timestamp and news ticker over the frame, laid out as the
    /// editor's EditMapView shows them on its 640x480 slide, scaled to the output height.
    /// </summary>
    public class OverlayRendering
    {
        const float EditorHeight = 480;
        const float Margin = 8;
        const float WatermarkMaxWidth = 160;
        const float WatermarkMaxHeight = 96;
        const int TimestampFontSize = 16;
        const float TimestampPaddingX = 4;
        const float TimestampPaddingY = 2;
        const float TickerHeight = 30;
        const float TickerPadding = 4;
        const float TickerMinimumTextHeight = 4;
        const double TickerUnitsPerSecond = 150;

        GDIBitmapCache imageCache;
        FontCache fontCache;

        public OverlayRendering(IDrawingFactory factory, GDIBitmapCache imageCache, FontCache fontCache)
        {
            this.imageCache = imageCache;
            this.fontCache = fontCache;
        }

        public void RenderOverlays(VideoFrameDesc frame, IRenderTarget rt)
        {
            var project = frame.project;
            if (project == null)
            {
                return;
            }

            // Example: a 1080-high output gives scale 2.25, so the 8-unit margin becomes 18 px.
            float scale = frame.outputHeight / EditorHeight;

            // A shown watermark with no image is skipped.
            if (project.ShowWatermark && project.WatermarkGDISource != null)
            {
                RenderWatermark(frame, rt, project.WatermarkGDISource, project.WatermarkLocation, scale);
            }
            if (project.ShowTimestamp)
            {
                // A null timestamp still draws the empty box.
                RenderTimestamp(frame, rt, project.Timestamp ?? "", scale);
            }
            if (project.ShowNewsTicker)
            {
                RenderNewsTicker(frame, rt, NewsTickerHelper.ToDisplayFormat(project.NewsTickerText), scale);
            }
        }

        void RenderWatermark(VideoFrameDesc frame, IRenderTarget rt, Bitmap watermarkBitmap, WatermarkLocation location, float scale)
        {
            var bitmap = imageCache.Get(watermarkBitmap);

            // Shrunk to fit the editor's maximum size, never enlarged.
            float fit = Math.Min(1f, Math.Min(WatermarkMaxWidth / watermarkBitmap.Width, WatermarkMaxHeight / watermarkBitmap.Height));
            // Example: a 320x96 image fits at 0.5, giving 160x48, then 360x108 at scale 2.25.
            float width = watermarkBitmap.Width * fit * scale;
            float height = watermarkBitmap.Height * fit * scale;
            float margin = Margin * scale;

            // Only TopLeft and BottomLeft go left, and only TopLeft and TopRight go up; every
            // other value lands right or bottom.
            bool left = location == WatermarkLocation.TopLeft || location == WatermarkLocation.BottomLeft;
            bool top = location == WatermarkLocation.TopLeft || location == WatermarkLocation.TopRight;
            float x = left ? margin : frame.outputWidth - margin - width;
            float y = top ? margin : frame.outputHeight - margin - height;

            rt.DrawImage(bitmap, new RectangleF(x, y, width, height), 0f, 1f, null);
        }

        void RenderTimestamp(VideoFrameDesc frame, IRenderTarget rt, string text, float scale)
        {
            // White text on a half-transparent black box, centred at the top.
            var font = fontCache.Get("Arial", (int)Math.Round(TimestampFontSize * scale), FontWeight.Normal);
            // Font size is rounded to whole units: 16 at scale 2.25 gives 36.
            SizeF textSize = rt.MeasureText(font, text);
            float width = textSize.Width + 2 * TimestampPaddingX * scale;
            float height = textSize.Height + 2 * TimestampPaddingY * scale;
            // Centred horizontally, one scaled margin below the top edge.
            var box = new RectangleF((frame.outputWidth - width) / 2, Margin * scale, width, height);

            rt.FillRectangle(box, Color.FromArgb(0x80, 0, 0, 0));
            rt.DrawText(font, text, Color.White, box, TextAlign.Center, VerticalTextAlign.VCenter);
        }

        void RenderNewsTicker(VideoFrameDesc frame, IRenderTarget rt, string text, float scale)
        {
            // A black strip along the bottom with the text scrolling right to left, at the speed
            // and wrap of the editor's NewsTickerControl.
            float stripHeight = TickerHeight * scale;
            var strip = new RectangleF(0, frame.outputHeight - stripHeight, frame.outputWidth, stripHeight);
            rt.FillRectangle(strip, Color.Black);

            // Line breaks become spaces so the ticker stays on one line. Empty text leaves only
            // the black strip.
            text = text.Replace('\n', ' ').Replace('\r', ' ');
            if (text.Length == 0)
            {
                return;
            }

            float padding = TickerPadding * scale;
            // Example: at scale 2.25 the strip is 67.5, padding 9 per side, so the text is 49.5
            // high and rounds to a size of 50.
            float textHeight = Math.Max(TickerMinimumTextHeight * scale, stripHeight - 2 * padding);
            var font = fontCache.Get("Arial", (int)Math.Round(textHeight), FontWeight.Normal);
            SizeF textSize = rt.MeasureText(font, text);

            // The remainder of a negative value stays negative. After adding outputWidth, the text
            // starts at the right edge and wraps once its end has left the left edge. Example:
            // 1920 wide, text 1000 wide, scale 2.25: at 2 s the offset is -675 and x is 1245.
            double offset = -(frame.milliseconds / 1000.0) * TickerUnitsPerSecond * scale;
            offset = offset % (textSize.Width + frame.outputWidth);
            offset += frame.outputWidth;

            // The clip keeps the scrolling text inside the strip and is cleared again right after.
            rt.SetClippingRect(Rectangle.Round(strip));
            rt.DrawText(font, text, Color.White, new RectangleF((float)offset, strip.Y + padding, textSize.Width, stripHeight - padding), TextAlign.Left, VerticalTextAlign.Top);
            rt.ClearClippingRect();
        }
    }
}
