using System;
using Drawing2D;
using System.Windows.Forms;

namespace D3DRenderer
{
	public unsafe class D3DBitmap: IBitmap,IDisposable
	{
		unsafe D3DState* d3dState;
		public int width,height;
		public unsafe TextureState* texture;
		public bool yAxisUpwards;
		unsafe void DestroyTexture()
		{
			Module1.ReleaseTexture(texture);
			Module1.delete((void*)texture);
			texture=(TextureState*)null;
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
			// Only Dispose(true) frees the texture; false does nothing.
			if (disposing)
			{
				// Release before delete, since delete frees the memory the pointer refers to;
				// nulling it afterwards leaves no dangling pointer.
				Module1.ReleaseTexture(texture);
				Module1.delete((void*)texture);
				texture=(TextureState*)null;
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
