/*
 * Holds Win32 and DirectShow constants, the user32 imports for registering and unregistering
 * device-interface notifications, and the device class GUIDs used as filters.
 */
using System;
using System.Runtime.InteropServices;

namespace MediaSources.Win32
{
	internal static class User32
	{
		// Device notification
		public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

		// broadcast device types
		public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		/// <summary>
		/// These are wParam values of WM_DEVICECHANGE; DeviceNotifyStream reacts only to these two.
		/// </summary>
		public const int DBT_DEVICEARRIVAL = 0x8000;
		public const int DBT_DEVTYP_DEVICEINTERFACE = 5;

		// windows messages
		public const int WM_DEVICECHANGE = 0x0219;

		// hresult codes
		public const int S_OK = 0x00000000;
		/// <summary>
		/// DeviceEnumeration uses S_FALSE as the end of an enumeration. VFW_S_NO_STOP_TIME is a
		/// success code for a sample that has a start time but no stop time.
		/// </summary>
		public const int S_FALSE = 0x00000001;
		public const int VFW_S_NO_STOP_TIME = 0x00040270;

		// Hresult error codes
		public const int VFW_E_SAMPLE_TIME_NOT_SET = unchecked((int)0x80040249);

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error report why a registration failed.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr RegisterDeviceNotification( IntPtr hRecipient, IntPtr NotificationFilter, UInt32 Flags);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern bool UnregisterDeviceNotification(IntPtr Handle);

        /// <summary>
        /// Devices.RegisterDeviceNotification puts these class GUIDs into its filter to choose
        /// which interfaces to watch.
        /// </summary>
        public readonly static Guid KSCATEGORY_CAPTURE = new Guid("{65E8773D-8F56-11D0-A3B9-00A0C9223196}");
        public readonly static Guid KSCATEGORY_AUDIO = new Guid("{6994AD04-93EF-11D0-A3CC-00A0C9223196}");

	}
}
