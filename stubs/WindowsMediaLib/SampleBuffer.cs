// Stand-in for the Windows Media Format SDK sample buffer (INSSBuffer). It is a small native COM
// object (IUnknown plus GetBuffer) over unmanaged memory, so the runtime wraps it in a real COM
// wrapper that callers release with Marshal.ReleaseComObject; the memory goes with the last release.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace WindowsMediaLib
{
    internal static unsafe class SampleBuffer
    {
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private static readonly Guid IID_IAgileObject = new Guid("94EA2B94-E9CC-49E0-C0FF-EE64CA8F5B90");

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeBuffer
        {
            public IntPtr VTable;
            public int RefCount;
            public IntPtr Data;
            public int Length;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr result);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int AddRefFn(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ReleaseFn(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetBufferFn(IntPtr self, out IntPtr buffer);

        // Kept referenced for the life of the process: the vtable points at these.
        private static readonly QueryInterfaceFn queryInterface = QueryInterface;
        private static readonly AddRefFn addRef = AddRef;
        private static readonly ReleaseFn release = Release;
        private static readonly GetBufferFn getBuffer = GetBuffer;
        private static readonly IntPtr vtable = CreateVTable();

        public static INSSBuffer Create(int size)
        {
            var native = (NativeBuffer*)Marshal.AllocHGlobal(sizeof(NativeBuffer));
            native->VTable = vtable;
            native->RefCount = 1;
            native->Data = Marshal.AllocHGlobal(Math.Max(size, 1));
            native->Length = size;
            try
            {
                return (INSSBuffer)Marshal.GetObjectForIUnknown((IntPtr)native);
            }
            finally
            {
                // The wrapper holds its own reference now.
                Release((IntPtr)native);
            }
        }

        public static byte[] GetBytes(INSSBuffer sample)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(sample);
            try
            {
                var native = (NativeBuffer*)unknown;
                var bytes = new byte[native->Length];
                Marshal.Copy(native->Data, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        /// <summary>
        /// The vtable holds only IUnknown and GetBuffer. The SDK's buffers also have GetLength,
        /// SetLength, GetMaxLength and GetBufferAndLength, so here the length stays at the size
        /// given to Create.
        /// </summary>
        private static IntPtr CreateVTable()
        {
            IntPtr table = Marshal.AllocHGlobal(IntPtr.Size * 4);
            Marshal.WriteIntPtr(table, 0, Marshal.GetFunctionPointerForDelegate(queryInterface));
            Marshal.WriteIntPtr(table, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(addRef));
            Marshal.WriteIntPtr(table, IntPtr.Size * 2, Marshal.GetFunctionPointerForDelegate(release));
            Marshal.WriteIntPtr(table, IntPtr.Size * 3, Marshal.GetFunctionPointerForDelegate(getBuffer));
            return table;
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr result)
        {
            if (iid == IID_IUnknown || iid == IID_IAgileObject || iid == typeof(INSSBuffer).GUID)
            {
                AddRef(self);
                result = self;
                return 0;
            }
            result = IntPtr.Zero;
            return E_NOINTERFACE;
        }

        private static int AddRef(IntPtr self)
        {
            return Interlocked.Increment(ref ((NativeBuffer*)self)->RefCount);
        }

        private static int Release(IntPtr self)
        {
            var native = (NativeBuffer*)self;
            int count = Interlocked.Decrement(ref native->RefCount);
            if (count == 0)
            {
                Marshal.FreeHGlobal(native->Data);
                Marshal.FreeHGlobal(self);
            }
            return count;
        }

        private static int GetBuffer(IntPtr self, out IntPtr buffer)
        {
            buffer = ((NativeBuffer*)self)->Data;
            return 0;
        }
    }
}
