// Stand-in for DirectShow's COM classes as the runtime sees them: a class derived from ComObject
// is a COM object (Marshal.IsComObject) over a small native IUnknown, so callers can release it
// with Marshal.ReleaseComObject while its managed methods do the work.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
    [ComImport, Guid("5B0E6C1A-3D1F-4E6B-9A57-2C8F1E4D7A10")]
    public class ComObject
    {
    }

    static unsafe class NativeUnknown
    {
        const int E_NOINTERFACE = unchecked((int)0x80004002);
        static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        [StructLayout(LayoutKind.Sequential)]
        struct Unknown
        {
            public IntPtr VTable;
            public int RefCount;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr result);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int CountFn(IntPtr self);

        // Kept referenced for the life of the process: the vtable points at these.
        static readonly QueryInterfaceFn queryInterface = QueryInterface;
        static readonly CountFn addRef = AddRef;
        static readonly CountFn release = Release;
        static readonly IntPtr vtable = CreateVTable();

        /// <summary>
        /// The creation callback for ExtensibleClassFactory: a new IUnknown with one reference.
        /// </summary>
        public static IntPtr Create(IntPtr aggregator)
        {
            var unknown = (Unknown*)Marshal.AllocHGlobal(sizeof(Unknown));
            unknown->VTable = vtable;
            unknown->RefCount = 1;
            return (IntPtr)unknown;
        }

        static IntPtr CreateVTable()
        {
            IntPtr table = Marshal.AllocHGlobal(IntPtr.Size * 3);
            Marshal.WriteIntPtr(table, 0, Marshal.GetFunctionPointerForDelegate(queryInterface));
            Marshal.WriteIntPtr(table, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(addRef));
            Marshal.WriteIntPtr(table, IntPtr.Size * 2, Marshal.GetFunctionPointerForDelegate(release));
            return table;
        }

        static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr result)
        {
            if (iid == IID_IUnknown)
            {
                AddRef(self);
                result = self;
                return HResult.S_OK;
            }
            result = IntPtr.Zero;
            return E_NOINTERFACE;
        }

        static int AddRef(IntPtr self)
        {
            return Interlocked.Increment(ref ((Unknown*)self)->RefCount);
        }

        static int Release(IntPtr self)
        {
            int count = Interlocked.Decrement(ref ((Unknown*)self)->RefCount);
            if (count == 0)
                Marshal.FreeHGlobal(self);
            return count;
        }
    }
}
