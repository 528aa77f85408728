// Stand-in for the native C++/CLI half of D3DRenderer (Direct3D 9 device, textures, render target, D3DX fonts and
// effects): keeps texture and target memory in unmanaged memory, copies pixel rows in and out, draws nothing.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace D3DRenderer
{
	public unsafe struct D3DState
	{
		public TextureState* target;
		public int scissorEnabled;
		public int scissorX, scissorY, scissorWidth, scissorHeight;
	}

	public unsafe struct TextureState
	{
		public byte* pixels;
		public int width, height, bytesPerPixel;
	}

	public struct FontState
	{
		public IntPtr font;
	}

	public unsafe struct EffectState
	{
		public fixed float constants[8];
	}

	public static unsafe class D3DNative
	{
		// Parameters of the chroma-key effect: name, first constant, number of floats.
		static readonly string[] chromaKeyNames = { "foregroundLimit", "backingLimit", "keyColorRgb" };
		static readonly int[] chromaKeyOffsets = { 0, 1, 4 };
		static readonly int[] chromaKeyCounts = { 1, 1, 4 };

		static T* New<T>() where T : unmanaged
		{
			T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
			*p = default(T);
			return p;
		}

		public static void delete(void* p)
		{
			if (p != null)
				Marshal.FreeHGlobal((IntPtr)p);
		}

		public static D3DState* CreateDevice()
		{
			return New<D3DState>();
		}

		public static void ReleaseDevice(D3DState* d3d)
		{
			if (d3d != null)
				d3d->target = null;
		}

		public static TextureState* CreateTexture(D3DState* d3d, int width, int height, int bytesPerPixel)
		{
			TextureState* t = New<TextureState>();
			t->width = width;
			t->height = height;
			t->bytesPerPixel = bytesPerPixel;
			int size = width * height * bytesPerPixel;
			t->pixels = (byte*)Marshal.AllocHGlobal(Math.Max(size, 1));
			for (int i = 0; i < size; i++)
				t->pixels[i] = 0;
			return t;
		}

		public static TextureState* CreateRenderTarget(D3DState* d3d, int width, int height)
		{
			return CreateTexture(d3d, width, height, 4);
		}

		public static void ReleaseTexture(TextureState* t)
		{
			if (t == null || t->pixels == null)
				return;
			Marshal.FreeHGlobal((IntPtr)t->pixels);
			t->pixels = null;
		}

		// Copies source rows (pitch bytes apart) into the texture top row first; rows stored bottom-up are turned over.
		// A row reaching past size is not copied.
		public static void UpdateTexture(D3DState* d3d, TextureState* t, byte* data, int size, int pitch, bool yAxisUpwards)
		{
			if (data == null)
				return;
			int rowBytes = t->width * t->bytesPerPixel;
			for (int y = 0; y < t->height && (long)y * pitch + rowBytes <= size; y++)
			{
				int row = yAxisUpwards ? t->height - 1 - y : y;
				Buffer.MemoryCopy(data + (long)y * pitch, t->pixels + (long)row * rowBytes, rowBytes, rowBytes);
			}
		}

		public static void BeginScene(D3DState* d3d, TextureState* target)
		{
			if (d3d->target != null)
				throw new InvalidOperationException("BeginScene called twice");
			d3d->target = target;
		}

		public static void EndScene(D3DState* d3d)
		{
			RequireScene(d3d);
			d3d->target = null;
		}

		static void RequireScene(D3DState* d3d)
		{
			if (d3d->target == null)
				throw new InvalidOperationException("Draw call outside BeginScene/EndScene");
		}

		public static void SetScissorRect(D3DState* d3d, int x, int y, int width, int height)
		{
			d3d->scissorEnabled = 1;
			d3d->scissorX = x;
			d3d->scissorY = y;
			d3d->scissorWidth = width;
			d3d->scissorHeight = height;
		}

		public static void DisableScissor(D3DState* d3d)
		{
			d3d->scissorEnabled = 0;
		}

		// Draws nothing: only the device state is checked.
		public static void DrawTexture(D3DState* d3d, TextureState* t, float x, float y, float width, float height, float angle, float opacity, EffectState* effect)
		{
			RequireScene(d3d);
		}

		public static void FillRect(D3DState* d3d, float x, float y, float width, float height, int argb)
		{
			RequireScene(d3d);
		}

		public static void DrawText(D3DState* d3d, FontState* font, string text, int argb, float x, float y, float width, float height, int format)
		{
			RequireScene(d3d);
		}

		// Gives the target's pixels row by row, top row first, bytesPerPixel bytes each (B, G, R[, X]); stops at size.
		public static void CopyRenderTarget(D3DState* d3d, TextureState* target, byte* dst, int size, int bytesPerPixel)
		{
			int count = Math.Min(target->width * target->height, size / bytesPerPixel);
			byte* src = target->pixels;
			for (int i = 0; i < count; i++, src += target->bytesPerPixel, dst += bytesPerPixel)
				for (int c = 0; c < bytesPerPixel; c++)
					dst[c] = src[c];
		}

		public static FontState* CreateFont(D3DState* d3d, string faceName, float height, int weight)
		{
			FontState* f = New<FontState>();
			var font = new Font(faceName, height, weight >= 700 ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
			f->font = GCHandle.ToIntPtr(GCHandle.Alloc(font));
			return f;
		}

		public static void ReleaseFont(FontState* f)
		{
			if (f == null || f->font == IntPtr.Zero)
				return;
			var handle = GCHandle.FromIntPtr(f->font);
			((Font)handle.Target).Dispose();
			handle.Free();
			f->font = IntPtr.Zero;
		}

		public static void MeasureText(FontState* f, string text, float* width, float* height)
		{
			var font = (Font)GCHandle.FromIntPtr(f->font).Target;
			using (var bitmap = new Bitmap(1, 1))
			using (var g = Graphics.FromImage(bitmap))
			{
				SizeF size = g.MeasureString(text, font);
				*width = size.Width;
				*height = size.Height;
			}
		}

		// Returns null for an effect the renderer does not hold.
		public static EffectState* CreateEffect(D3DState* d3d, string name)
		{
			return name == "chromaKey" ? New<EffectState>() : null;
		}

		public static void ReleaseEffect(EffectState* e)
		{
			if (e != null)
				*e = default(EffectState);
		}

		// Returns false for a parameter the effect does not have.
		public static bool SetEffectFloats(EffectState* e, string name, float* values, int count)
		{
			int i = Array.IndexOf(chromaKeyNames, name);
			if (i < 0)
				return false;
			for (int c = 0; c < Math.Min(count, chromaKeyCounts[i]); c++)
				e->constants[chromaKeyOffsets[i] + c] = values[c];
			return true;
		}
	}
}
