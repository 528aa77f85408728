/*
 * Imports waveInMessage and the driver message codes 2060 and 2061, used to query a device
 * interface name and its size.
 */
using System.Runtime.InteropServices;

namespace MediaSources.Win32
{
    static class Winmm
    {
        public const uint DRV_RESERVED = 2048;
        public const uint DRV_QUERYDEVICEINTERFACE = DRV_RESERVED + 12;
        public const uint DRV_QUERYDEVICEINTERFACESIZE = DRV_RESERVED + 13;

        [DllImport("winmm")]
        public static extern int waveInMessage(uint hWaveIn, uint msg, int dw1, int dw2);
    }
}
