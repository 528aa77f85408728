/*
 * Turns Win32 device-interface broadcasts into a callback. A hidden NativeWindow receives
 * WM_DEVICECHANGE, and two notification registrations, one per device class, direct video and
 * audio interface events to it. One Dispose of the returned object unregisters both and destroys
 * the window. The file also queries a wave-in device's interface path through two winmm messages,
 * first for the size and then for the data.
 */
using System;
using MediaSources.Win32;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MediaSources.Utils;

namespace MediaSources.Win32Helpers
{
    internal static class DeviceNotifyStream
    {
        public static IDisposable Create(Action onDeviceAddedOrRemoved)
        {
            var deviceNotifyWindow = new InvisibleWindow((msg, wParam, lParam) =>
            {
                // Only arrivals and completed removals trigger the callback. Messages reach the
                // thread that created the window, so that thread needs a message loop.
                if ((msg == User32.WM_DEVICECHANGE && wParam.ToInt32() == User32.DBT_DEVICEARRIVAL) ||
                    (msg == User32.WM_DEVICECHANGE && wParam.ToInt32() == User32.DBT_DEVICEREMOVECOMPLETE))
                {
                    onDeviceAddedOrRemoved();
                }
            });

            var videoNotifyHandle = Devices.RegisterDeviceNotification(deviceNotifyWindow.Handle, DeviceType.Video);
            var audioNotifyHandle = Devices.RegisterDeviceNotification(deviceNotifyWindow.Handle, DeviceType.Audio);

            // Both registrations are removed before the window they target is destroyed.
            return new ActionDisposable(() =>
            {
                videoNotifyHandle.Dispose();
                audioNotifyHandle.Dispose();
                deviceNotifyWindow.DestroyHandle();
            });
        }
    }
    
    internal static class Devices
    {
        public static IDisposable RegisterDeviceNotification(IntPtr windowHandle, DeviceType type)
        {
            IntPtr buffer = IntPtr.Zero;
            try
            {
                // Set up buffer.
                var dbcc = new DEV_BROADCAST_DEVICEINTERFACE();
                // dbcc_size must equal the structure's marshalled size.
                dbcc.dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE));
                dbcc.dbcc_devicetype = User32.DBT_DEVTYP_DEVICEINTERFACE;
                if (type == DeviceType.Video)
                {
                    dbcc.dbcc_classguid = User32.KSCATEGORY_CAPTURE;
                }
                else if (type == DeviceType.Audio)
                {
                    dbcc.dbcc_classguid = User32.KSCATEGORY_AUDIO;
                }
                else
                {
                    // Thrown while buffer is still Zero, and FreeHGlobal on Zero does nothing.
                    throw new ArgumentException("Unrecognized device type " + type);
                }
                // Allocate and copy buffer.
                buffer = Marshal.AllocHGlobal(dbcc.dbcc_size);
                Marshal.StructureToPtr(dbcc, buffer, false);
                var hDevNotify = User32.RegisterDeviceNotification(windowHandle, buffer, User32.DEVICE_NOTIFY_WINDOW_HANDLE);
                return new ActionDisposable(() =>
                    {
                        User32.UnregisterDeviceNotification(hDevNotify);
                    });
            }
            finally
            {
                // The buffer is freed once registration returns; only the notification handle is
                // kept, inside the returned disposable.
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// The first call writes the required byte count into the 4-byte cbBuffer; the second fills
        /// a buffer of that many bytes with a null-terminated UTF-16 string.
        /// </summary>
        public static string WaveInQueryDeviceInterface(int deviceId)
        {
            var cbBuffer = Marshal.AllocCoTaskMem(4);
            try
            {
                // waveInMessage returns an MMRESULT, whose errors are positive, so any nonzero result
                // is a failure.
                var result = Winmm.waveInMessage((uint)deviceId, Winmm.DRV_QUERYDEVICEINTERFACESIZE, cbBuffer.ToInt32(), 0);
                if (result != 0)
                    throw new ExternalException("waveInMessage failed", result);
                // The size read back is in bytes, which matches AllocCoTaskMem's argument.
                var buffer = Marshal.AllocCoTaskMem(Marshal.ReadInt32(cbBuffer));
                try
                {
                    result = Winmm.waveInMessage((uint)deviceId, Winmm.DRV_QUERYDEVICEINTERFACE, buffer.ToInt32(), Marshal.ReadInt32(cbBuffer));
                    if (result != 0)
                        throw new ExternalException("waveInMessage failed", result);
                    return Marshal.PtrToStringUni(buffer);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(buffer);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(cbBuffer);
            }
        }
    }

    /// <summary>
    /// A hidden window that passes every message it receives to the callback.
    /// </summary>
    internal class InvisibleWindow : NativeWindow
    {
        /// <summary>
        /// The delegate is held in a field so it lives as long as the window.
        /// </summary>
        private WndProcDelegate callback;

        public InvisibleWindow(WndProcDelegate callback)
        {
            this.callback = callback;
            CreateParams cp = new CreateParams();
            cp.ClassName = "Message";
            CreateHandle(cp);
        }

        protected override void WndProc(ref Message m)
        {
            // Default processing runs first, then the callback receives the message's number and
            // parameters.
            base.WndProc(ref m);
            callback(m.Msg, m.WParam, m.LParam);
        }
    }
}
