/*
 * Draws one video frame of a map: the backdrop is cropped to the region that fits the output
 * aspect ratio and drawn full size, then each symbol instance is drawn, scaled and placed relative
 * to the backdrop's critical region, with optional text beside or over it. The cropped backdrop is
 * kept in slideBitmap between calls, and lastMap and lastRegion decide when it must be copied
 * again.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using Drawing2D;

namespace SollaZa.Rendering2
{
	public class SlideRendering
	{
		Model.Document.Map lastMap;
		IDrawingFactory factory;
		IBitmap slideBitmap;
		GDIBitmapCache imageCache;
		FontCache fontCache;
		Int32Rect lastRegion = Int32Rect.Empty;

		public SlideRendering (IDrawingFactory factory, GDIBitmapCache imageCache, FontCache fontCache)
		{
			this.factory = factory;
			this.imageCache = imageCache;
			this.fontCache = fontCache;
		}

		public void RenderMap (VideoFrameDesc frame, SollaZa.Model.Document.Map map, int xOffset, IRenderTarget rt)
		{
			int width = frame.outputWidth;
			int height = frame.outputHeight;

			Int32Rect gdiRegion = map.MapBackdrop.GetGDIRegionForAspect (width / (float)height);

			// The backdrop is copied only when a different map instance arrives or the aspect
			// gives a new region; otherwise the cached slideBitmap is reused.
			if (!object.ReferenceEquals (map, lastMap) || !lastRegion.Equals (gdiRegion)) {
				// update backdrop
				lastMap = map;
				lastRegion = gdiRegion;
				slideBitmap = SizeHelpers.EnsureBitmapSize (factory, slideBitmap, gdiRegion.Width, gdiRegion.Height, Drawing2D.ImageFormat.Xrgb32);

				var gs = map.MapBackdrop.GDISource;
				BitmapData bd = gs.LockBits (new Rectangle (0, 0, gs.Width, gs.Height), ImageLockMode.ReadOnly, gs.PixelFormat);
				int bytesPerPixel = 4;
				// Byte offset of the region's top-left pixel, at four bytes per pixel; e.g. Y=2,
				// X=10, Stride=4000 gives 8000+40=8040.
				int offset = gdiRegion.Y * bd.Stride + gdiRegion.X * bytesPerPixel;
				var src = IntPtr.Add (bd.Scan0, offset);
				// Passes the bytes from the region start to the buffer end, with the source
				// stride, so each row is read from the source's own row layout.
				slideBitmap.SetData (new DataBuffer (src, bd.Stride * bd.Height - offset), bd.Stride,false);
				gs.UnlockBits (bd);
			}

			// draw background
			rt.DrawImage (slideBitmap, new RectangleF (xOffset, 0, width, height), 0f, 1f, null);

			var critical = map.MapBackdrop.CriticalRegionForView (new System.Windows.Size (width, height));
			// draw contents
			float critScale = (float)critical.Height * (float)map.SymbolScale * 0.05f;
			foreach (var si in map.SymbolInstances) {
				// choose frame
				var symframe = si.Symbol.GetFrame (true, frame.milliseconds, si.Text);

				// position/scale/rotate
				int imgWidth = (int)(((float)(symframe.Image.GDIBitmap.Width)
					/ (float)(symframe.Image.GDIBitmap.Height)) * critScale * symframe.ImageScale);
				int imgHeight = (int)(critScale * symframe.ImageScale);

				// Positions are in units of critical height, with X measured from the region's
				// horizontal centre; e.g. X=0.5, height 1000, width 1600, left 0 gives
				// 500+800=1300.
				float offx = (float)(si.Position.X * critical.Height + critical.Width / 2 + critical.X) ;
				float offy = (float)(si.Position.Y * critical.Height + critical.Y);

				offx -= imgWidth / 2;
				offy -= imgHeight / 2;

				// draw image
				var img = imageCache.Get (symframe.Image.GDIBitmap);
				// Snaps the top-left corner to whole pixels.
				offx = (float)Math.Round (offx);
				offy = (float)Math.Round (offy);
				var symbolRect = new RectangleF (offx + xOffset, offy, imgWidth, imgHeight);
				rt.DrawImage (img, symbolRect, MathFunctions.DegToRad ((float)(si.Angle + symframe.Angle)), 1f, null);

				// draw text

				// if there is text to draw
				if (!string.IsNullOrEmpty (symframe.Text)) {

					int textHeight = (int)(critScale * symframe.TextScale);

					var textColor = Color.FromArgb (symframe.TextColor.R, symframe.TextColor.G, symframe.TextColor.B);

					var textLayout = GetSymbolTextRect (symbolRect, symframe.TextPosition);

					// get font from font cache
					var font = fontCache.Get ("Arial", textHeight, Drawing2D.FontWeight.Normal);

					// draw
					rt.DrawText (font, symframe.Text, textColor, textLayout.Item1, textLayout.Item2, VerticalTextAlign.VCenter);
				}

			}
		}

		/// <summary>
		/// Left and Right return a zero-width rectangle at that edge of the symbol, paired with the
		/// matching alignment.
		/// </summary>
		private static Tuple<RectangleF, TextAlign> GetSymbolTextRect (RectangleF symbolRect, Model.Document.SymbolTextPosition textPos)
		{
			switch (textPos) {
			case Model.Document.SymbolTextPosition.Center:
				return Tuple.Create (symbolRect, TextAlign.Center);
			case Model.Document.SymbolTextPosition.Left:
				var recto = new RectangleF (symbolRect.X, symbolRect.Y, 0, symbolRect.Height);
				return Tuple.Create (recto, TextAlign.Left);
			case Model.Document.SymbolTextPosition.Right:
				var rect = new RectangleF (symbolRect.Right, symbolRect.Y, 0, symbolRect.Height);
				return Tuple.Create (rect, TextAlign.Right);
			default:
				throw new ArgumentException ("Unknown symbol text position: " + textPos);
			}
		}
	}
}
