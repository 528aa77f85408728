using System;

namespace SollaZa
{
    public static class TickCount
    {
        /// <summary>
        /// The millisecond tick with the sign bit cleared, so it never goes below zero, even after
        /// the tick wraps.
        /// </summary>
        public static int AsNonNegative
        {
            get { return Environment.TickCount & int.MaxValue; }
        }
    }
}
