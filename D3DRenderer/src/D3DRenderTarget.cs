using System.Drawing;
using Drawing2D;

namespace D3DRenderer
{
	/// <summary>
	/// Draws into one native render-target texture on the shared device. BeginDraw binds that
	/// texture as the scene target, and EndDraw ends the scene.
	/// </summary>
	public unsafe class D3DRenderTarget: IRenderTarget
	{
		// D3DX DrawText format flags.
		const int DT_CENTER = 0x1, DT_RIGHT = 0x2, DT_VCENTER = 0x4, DT_BOTTOM = 0x8, DT_SINGLELINE = 0x20, DT_NOCLIP = 0x100;
		D3DState* d3dState;
		TextureState* target;
		int width, height;
		internal D3DRenderTarget(D3DState* d3dState, int width, int height)
		{
			this.d3dState = d3dState;
			this.width = width;
			this.height = height;
			target = D3DNative.CreateRenderTarget(d3dState, width, height);
		}
		public int Width
		{
			get {
				return width;
			}
		}
		public int Height
		{
			get {
				return height;
			}
		}
		public void BeginDraw()
		{
			D3DNative.BeginScene(d3dState, target);
		}
		public void EndDraw()
		{
			D3DNative.EndScene(d3dState);
		}
		public void SetClippingRect(Rectangle rect)
		{
			D3DNative.SetScissorRect(d3dState, rect.X, rect.Y, rect.Width, rect.Height);
		}
		public void ClearClippingRect()
		{
			D3DNative.DisableScissor(d3dState);
		}
		public void CopyData(DataBuffer target)
		{
			// The last argument is bytes per pixel: 4 here and 3 in CopyToRgb24.
			D3DNative.CopyRenderTarget(d3dState, this.target, (byte*)target.ptr, target.size, 4);
		}
		public void CopyToRgb24(DataBuffer target)
		{
			D3DNative.CopyRenderTarget(d3dState, this.target, (byte*)target.ptr, target.size, 3);
		}
		public void DrawImage(IBitmap bitmap, RectangleF destinationRect, float angleRadians, float opacity, IEffect effect)
		{
			// The casts accept only objects made by D3DDrawingFactory; any other IBitmap or
			// IEffect throws InvalidCastException. A null effect becomes a null effect pointer.
			var d3dEffect = (D3DEffect)effect;
			D3DNative.DrawTexture(d3dState, ((D3DBitmap)bitmap).texture, destinationRect.X, destinationRect.Y, destinationRect.Width, destinationRect.Height,
				angleRadians, opacity, d3dEffect == null ? null : d3dEffect.effect);
		}
		public void DrawText(IFontFace face, string text, Color color, RectangleF bounds, TextAlign alignment, VerticalTextAlign valign)
		{
			// Text is always drawn on one line and without clipping. Left and top are zero in the
			// DrawText flags, so only center, right, vcenter and bottom add bits. For example,
			// Center with VCenter gives 0x20 | 0x100 | 0x1 | 0x4 = 0x125.
			int format = DT_SINGLELINE | DT_NOCLIP;
			if (alignment == TextAlign.Center)
				format |= DT_CENTER;
			else if (alignment == TextAlign.Right)
				format |= DT_RIGHT;
			if (valign == VerticalTextAlign.VCenter)
				format |= DT_VCENTER;
			else if (valign == VerticalTextAlign.Bottom)
				format |= DT_BOTTOM;
			// ToArgb packs the color into one int as 0xAARRGGBB.
			D3DNative.DrawText(d3dState, ((D3DFontFace)face).font, text, color.ToArgb(), bounds.X, bounds.Y, bounds.Width, bounds.Height, format);
		}
		public SizeF MeasureText(IFontFace face, string text)
		{
			float w, h;
			D3DNative.MeasureText(((D3DFontFace)face).font, text, &w, &h);
			return new SizeF(w, h);
		}
		public void FillRectangle(RectangleF rectangle, Color color)
		{
			D3DNative.FillRect(d3dState, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, color.ToArgb());
		}
		public void Dispose()
		{
			D3DNative.ReleaseTexture(target);
			D3DNative.delete(target);
			target = null;
		}
	}
}
