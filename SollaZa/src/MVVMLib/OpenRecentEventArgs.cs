using System;

namespace SollaZa.MVVMLib
{
    /// <summary>
    /// The zero-based position of the recent file picked from the recent file list.
    /// </summary>
    public class OpenRecentEventArgs : EventArgs
    {
        public int Index { get; private set; }

        public OpenRecentEventArgs(int index)
        {
            Index = index;
        }
    }
}
