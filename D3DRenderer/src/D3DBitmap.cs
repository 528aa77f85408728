/*
 * Wraps a native Direct3D texture as a drawing bitmap: the constructor allocates it at the given
 * size, SetData uploads pixel rows into it, and Dispose frees it and nulls the pointer.
 */
using System;
using Drawing2D;

namespace D3DRenderer
{
	public unsafe class D3DBitmap: IBitmap,IDisposable
	{
		D3DState* d3dState;
		public int width,height;
		public TextureState* texture;
		public bool yAxisUpwards;
		internal D3DBitmap(D3DState* d3dState, int width, int height, ImageFormat format)
		{
			this.d3dState = d3dState;
			this.width = width;
			this.height = height;
			// Rgb24 maps to 3 bytes per pixel; every other format gets 4.
			texture = D3DNative.CreateTexture(d3dState, width, height, format == ImageFormat.Rgb24 ? 3 : 4);
		}
		public void SetData(DataBuffer data, int pitch, bool yAxisUpwards)
		{
			this.yAxisUpwards = yAxisUpwards;
			// The pitch is the byte stride between rows that is passed to the native upload.
			D3DNative.UpdateTexture(d3dState, texture, (byte*)data.ptr, data.size, pitch, yAxisUpwards);
		}
		void DestroyTexture()
		{
			D3DNative.ReleaseTexture(texture);
			D3DNative.delete(texture);
			texture=null;
		}
		public virtual int Width
		{
			get {
				return this.width;
			}
		}
		public virtual int Height
		{
			get {
				return this.height;
			}
		}
		protected virtual void Dispose(bool disposing)
		{
			// The native texture is released only when disposing is true, so a call with false
			// frees nothing.
			if (disposing)
			{
				D3DNative.ReleaseTexture(texture);
				D3DNative.delete(texture);
				texture=null;
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
