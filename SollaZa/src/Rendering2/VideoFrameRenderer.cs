using System;
using System.Drawing;
using System.Diagnostics;
using Drawing2D;

namespace SollaZa.Rendering2
{
    /// <summary>
    /// Everything one frame needs: output and camera sizes, the pixel pointers, compositing
    /// settings and the slide data.
    /// </summary>
    public class VideoFrameDesc
    {
        public int outputWidth;
        public int outputHeight;

        /// <summary>
        /// Receives the finished frame as packed 24-bit RGB, so it must hold at least outputWidth *
        /// outputHeight * 3 bytes.
        /// </summary>
        public IntPtr result;

        public int inputWidth;
        public int inputHeight;

        /// <summary>
        /// Camera pixels as 32-bit BGRA, inputWidth * 4 bytes per row. IntPtr.Zero selects the
        /// slides-only path in DoRender.
        /// </summary>
        public IntPtr sourceFrame;

        public bool flipInput;

        public CompositingParameters compositingParams;
        public Model.Document.Map map;
        public int milliseconds;
        public Model.Document.Project project;

        public bool showDebugInfo = false;
    }

    /// <summary>
    /// Draws one composited output frame. The render target and camera bitmap are kept between
    /// calls and only rebuilt when a size changes, so one instance should serve one stream.
    /// </summary>
    public class VideoFrameRenderer
    {
        private IDrawingFactory factory;

        private IRenderTarget rt;
        private IBitmap cameraBitmap;
        private IFontFace debugTextFont;
        private IEffect chromaKeyEffect;

        private GDIBitmapCache imageCache;
        private FontCache fontCache;
        
        private SlideRendering slideRenderer;
        private OverlayRendering overlayRenderer;

        public VideoFrameRenderer(IDrawingFactory factory)
        {
            this.factory = factory;

            imageCache = new GDIBitmapCache(factory);
            fontCache = new FontCache(factory);

            debugTextFont = factory.CreateFontFace("Arial", 16, FontWeight.Bold);
            chromaKeyEffect = factory.GetEffect("chromaKey");

            slideRenderer = new SlideRendering(factory, imageCache, fontCache);
            overlayRenderer = new OverlayRendering(factory, imageCache, fontCache);
        }

        public void Render(VideoFrameDesc frame)
        {
            Stopwatch stopwatch = null;

            if (frame.showDebugInfo)
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
            }

            // Reuses the previous target and bitmap when the sizes match, which avoids
            // reallocating on every frame.
            rt = SizeHelpers.EnsureRenderTargetSize(factory, rt, frame.outputWidth, frame.outputHeight);
            cameraBitmap = SizeHelpers.EnsureBitmapSize(factory, cameraBitmap, frame.inputWidth, frame.inputHeight, ImageFormat.Argb32);
            // Row stride is inputWidth * 4 because the camera frame is tightly packed BGRA. With no
            // camera frame there is nothing to copy.
            if (frame.sourceFrame != IntPtr.Zero)
                cameraBitmap.SetData(new DataBuffer(frame.sourceFrame, frame.inputWidth * frame.inputHeight * 4), frame.inputWidth * 4, frame.flipInput);

            rt.BeginDraw();

            DoRender(frame);

            // The stopwatch stops before the label is drawn, so the printed time covers the
            // compositing but not the debug text itself.
            if (frame.showDebugInfo)
            {
                stopwatch.Stop();
                rt.FillRectangle(new RectangleF(0, 0, frame.outputWidth / 3, 18), Color.Black);
                rt.DrawText(debugTextFont, stopwatch.Elapsed.TotalMilliseconds.ToString() + "ms", Color.Yellow, new RectangleF(0, 0, 0, 0), TextAlign.Left, VerticalTextAlign.Top);
            }
        
            rt.EndDraw();
            // The copy must come after EndDraw so it reads the finished frame.
            rt.CopyToRgb24(new DataBuffer(frame.result, frame.outputWidth * frame.outputHeight * 3));
        }

        private void DoRender(VideoFrameDesc frame)
        {

            if (frame.sourceFrame == IntPtr.Zero)
            {
                // With no camera frame only the slide and its overlays are drawn, whatever the
                // compositing mode.
                slideRenderer.RenderMap(frame, frame.map, 0, rt);
                overlayRenderer.RenderOverlays(frame, rt);
            }
            else if (frame.compositingParams.CompositingMode == CompositingMode.ChromaKey)
            {
                slideRenderer.RenderMap(frame, frame.map, 0, rt);

                // The limits are passed as floats and the key colour as linear scRGB components,
                // in the form the effect parameters take here.
                chromaKeyEffect.SetValue("foregroundLimit", (float)frame.compositingParams.ForegroundLimit);
                chromaKeyEffect.SetValue("backingLimit", (float)frame.compositingParams.BackgroundLimit);
                var keyColor = frame.compositingParams.KeyColor;
                chromaKeyEffect.SetValue("keyColorRgb", new float[] { keyColor.ScR, keyColor.ScG, keyColor.ScB, keyColor.ScA });

                RectangleF container = new RectangleF(0, 0, frame.outputWidth, frame.outputHeight);

                // The camera image is zoomed to fill and can spill past the frame edges, so the
                // clip keeps it inside the output.
                rt.SetClippingRect(Rectangle.Round(container));
                var region = ZoomToFill(container, new SizeF(cameraBitmap.Width, cameraBitmap.Height));
                
                rt.DrawImage(cameraBitmap, region, 0, 1, chromaKeyEffect);

                overlayRenderer.RenderOverlays(frame, rt);
            }
            else if (frame.compositingParams.CompositingMode == CompositingMode.PictureInPicture)
            {
                slideRenderer.RenderMap(frame, frame.map, 0, rt);

                // The inset is a quarter of the output in each dimension, with a margin of 2.5%
                // per side. At 1920x1080 that is 480x270, inset 96 px horizontally and 54 px
                // vertically from the edges.
                float fraction = 0.25f;
                float margin = fraction * 0.1f;

                SizeF size = new SizeF(frame.outputWidth * fraction, frame.outputHeight * fraction);
                SizeF marginSize = new SizeF(frame.outputWidth * margin, frame.outputHeight * margin);

                var container = new RectangleF(0, 0, frame.outputWidth, frame.outputHeight);
                container.Inflate(-marginSize.Width * 2, -marginSize.Height * 2);

                var region = AlignToCorner(container, size, frame.compositingParams.PipCorner);
                // The black fill, shrunk by 2 px before the camera image is drawn, leaves a
                // 2-pixel black frame around it.
                rt.FillRectangle(region, Color.Black);
                region.Inflate(-2, -2);
                rt.DrawImage(cameraBitmap, region, 0, 1, null);

                overlayRenderer.RenderOverlays(frame, rt);
            }          
            else if (frame.compositingParams.CompositingMode == CompositingMode.SplitScreen)
            {
                int gap = 8;
                Rectangle camRect, slideRect;

                if (frame.compositingParams.SplitScreenMode == SplitScreenMode.VideoOnLeft)
                {
                    // Video takes the left third. At 1920 wide with gap 8, the split is at 639:
                    // the camera gets 0..635 and the slide starts at 643 with width 1277.
                    MakeSplitRects(0.33333333f, frame.outputWidth, frame.outputHeight, gap, out camRect, out slideRect);
                }
                else
                {
                    // Slide on the left two thirds, camera in the remaining right third. The out
                    // arguments are swapped accordingly.
                    MakeSplitRects(0.66666667f, frame.outputWidth, frame.outputHeight, gap, out slideRect, out camRect);
                }

                rt.SetClippingRect(slideRect);
                // The map is drawn at full output width. This offset moves its centre to the
                // centre of slideRect, so the clip shows the middle of the slide. With slideRect
                // X=643 and width 1277, the offset is 643 - 321.5 = 321.5, truncated to 321.
                float offset = (float)slideRect.X - ((float)frame.outputWidth - (float)slideRect.Width) / 2;
                slideRenderer.RenderMap(frame, frame.map, (int)offset, rt);

                rt.SetClippingRect(camRect);
                var region = ZoomToFill(camRect, new SizeF(cameraBitmap.Width, cameraBitmap.Height));
                rt.DrawImage(cameraBitmap, region, 0, 1, null);

                // The clip is cleared so overlays can cover the whole frame, including the gap.
                rt.ClearClippingRect();

                overlayRenderer.RenderOverlays(frame, rt);
            }
            else
            {
                throw new NotImplementedException("Unsupported compositing mode in renderer: " + frame.compositingParams.CompositingMode.ToString());
            }
        }

        /// <summary>
        /// Splits the width at fraction * width and removes gap/2 from each side of the split. An
        /// odd gap loses one pixel to integer division.
        /// </summary>
        private void MakeSplitRects(float fraction, int width, int height, int gap, out Rectangle left, out Rectangle right)
        {
            int half = gap / 2;
            int offset = (int)(fraction * width);
            left = new Rectangle(0, 0, offset - half, height);
            right = new Rectangle(offset + half, 0, width - offset - half, height);
        }

        /// <summary>
        /// Places a rectangle of the given size flush against one corner of the container. Only the
        /// four defined corners are accepted; any other value throws.
        /// </summary>
        private static RectangleF AlignToCorner(RectangleF container, SizeF frame, PipCorner corner)
        {
            switch (corner)
            {
                case PipCorner.TopLeft:
                    return new RectangleF(container.X, container.Y, frame.Width, frame.Height);

                case PipCorner.TopRight:
                    return new RectangleF(container.Right - frame.Width, container.Y, frame.Width, frame.Height);

                case PipCorner.BottomLeft:
                    return new RectangleF(container.X, container.Bottom - frame.Height, frame.Width, frame.Height);

                case PipCorner.BottomRight:
                    return new RectangleF(container.Right - frame.Width, container.Bottom - frame.Height, frame.Width, frame.Height);

                default:
                    throw new NotImplementedException("AlignToCorner: corner = " + corner.ToString());
            }
        }

        /// <summary>
        /// Scales the frame to cover the container while keeping its aspect ratio, and centres it
        /// so the overflow is split evenly on both sides. Example: a 640x480 frame in a 1920x1080
        /// container becomes 1920x1440 at Y = -180.
        /// </summary>
        private static RectangleF ZoomToFill(RectangleF container, SizeF frame)
        {
            float containerRatio = container.Width / container.Height;
            float frameRatio = frame.Width / frame.Height;

            RectangleF result = new RectangleF();

            if (containerRatio > frameRatio)
            {
                result.X = container.X;
                result.Width = container.Width;
                // The scaled height: the container width divided by the frame's aspect ratio.
                float ourHeight = container.Width / frameRatio;
                result.Y = container.Y + (container.Height / 2 - ourHeight / 2);
                result.Height = ourHeight;
            }
            else
            {
                result.Y = container.Y;
                result.Height = container.Height;
                float ourWidth = container.Height * frameRatio;
                result.X = container.X + (container.Width / 2 - ourWidth / 2);
                result.Width = ourWidth;
            }

            return result;
        }
    }
}
