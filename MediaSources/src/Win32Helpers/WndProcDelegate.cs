/*
 * Declares a callback that receives window messages with their parameters.
 */
using System;

namespace MediaSources.Win32Helpers
{
    delegate void WndProcDelegate(int msg, IntPtr wParam, IntPtr lParam);
}
