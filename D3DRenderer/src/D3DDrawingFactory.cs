using System;
using Drawing2D;

namespace D3DRenderer
{
	/// <summary>
	/// Creates one native device, and every render target, bitmap, font and effect made here keeps
	/// a raw pointer to it. Dispose those objects before this factory, since Dispose deletes the
	/// device.
	/// </summary>
	public unsafe class D3DDrawingFactory: IDrawingFactory
	{
		D3DState* d3dState;
		public D3DDrawingFactory()
		{
			d3dState = D3DNative.CreateDevice();
		}
		public IRenderTarget CreateRenderTarget(int width, int height)
		{
			return new D3DRenderTarget(d3dState, width, height);
		}
		public IBitmap CreateBitmap(int width, int height, ImageFormat format)
		{
			return new D3DBitmap(d3dState, width, height, format);
		}
		public IFontFace CreateFontFace(string fontName, float size, FontWeight weight)
		{
			// Bold maps to weight 700 and every other weight to 400, the usual numeric font
			// weights.
			return new D3DFontFace(D3DNative.CreateFont(d3dState, fontName, size, weight == FontWeight.Bold ? 700 : 400));
		}
		public IEffect GetEffect(string effectName)
		{
			// Each call builds a new native effect, so every returned IEffect needs its own
			// Dispose even for the same name.
			EffectState* effect = D3DNative.CreateEffect(d3dState, effectName);
			if (effect == null)
				throw new ArgumentException("Unknown effect: " + effectName);
			return new D3DEffect(effect);
		}
		public void Dispose()
		{
			D3DNative.ReleaseDevice(d3dState);
			D3DNative.delete(d3dState);
			d3dState = null;
		}
	}

	public unsafe class D3DFontFace: IFontFace
	{
		internal FontState* font;
		internal D3DFontFace(FontState* font)
		{
			this.font = font;
		}
		public void Dispose()
		{
			D3DNative.ReleaseFont(font);
			D3DNative.delete(font);
			font = null;
		}
	}

	public unsafe class D3DEffect: IEffect
	{
		internal EffectState* effect;
		internal D3DEffect(EffectState* effect)
		{
			this.effect = effect;
		}
		public void SetValue(string property, float value)
		{
			// The float lives on the stack, so its address is valid as a one-element array only
			// during this call.
			SetFloats(property, &value, 1);
		}
		public void SetValue(string property, float[] value)
		{
			// Pinning stops the array from moving while native code reads it. An empty array pins
			// as a null pointer with a count of 0.
			fixed (float* p = value)
				SetFloats(property, p, value.Length);
		}
		void SetFloats(string property, float* values, int count)
		{
			if (!D3DNative.SetEffectFloats(effect, property, values, count))
				throw new ArgumentException("Unknown effect parameter: " + property);
		}
		public void Dispose()
		{
			D3DNative.ReleaseEffect(effect);
			D3DNative.delete(effect);
			effect = null;
		}
	}
}
