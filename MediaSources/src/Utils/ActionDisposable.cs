/*
 * Wraps an action as an IDisposable that runs it on the first Dispose only; NullDisposable is a
 * lazily created, shared instance that does nothing.
 */
using System;

namespace MediaSources.Utils
{
    internal class ActionDisposable : IDisposable
    {
        private bool disposed = false;
        private Action disposeFunc;
        private static IDisposable nullDisposable;

        public ActionDisposable(Action disposeFunc)
        {
            this.disposeFunc = disposeFunc;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set before the action runs, so a Dispose called again from inside
                // disposeFunc doesn't run the action twice.
                disposed = true;
                disposeFunc();
            }
        }

        public static IDisposable NullDisposable
        {
            get
            {
                if (nullDisposable == null)
                {
                    nullDisposable = new ActionDisposable(() => { });
                }
                return nullDisposable;
            }
        }
    }
}
