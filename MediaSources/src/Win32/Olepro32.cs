/*
 * Imports OleCreatePropertyFrame, which opens a modal property-page dialog for the given COM
 * object and pages.
 */
using System;
using System.Runtime.InteropServices;

namespace MediaSources.Win32
{
    public static class Olepro32
    {
        /// <summary>
        /// ppUnk passes one object by reference as its COM interface.
        /// </summary>
        [DllImport("olepro32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int OleCreatePropertyFrame(
            IntPtr hwndOwner, int x, int y, string lpszCaption,
            int cObjects, [In, MarshalAs (UnmanagedType.Interface)] ref Object ppUnk,
            int cPages, IntPtr pPageClsID, int lcid, int dwReserved, IntPtr pvReserved);
    }
}
