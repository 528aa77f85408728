/*
 * Distinguishes audio devices from video devices.
 */
namespace MediaSources.Win32Helpers
{
    enum DeviceType
    {
        Audio,
        Video
    }
}
