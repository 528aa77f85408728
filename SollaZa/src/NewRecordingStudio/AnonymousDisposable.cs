using System;
using System.Reactive.Disposables;

namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// Runs its action at most once. Later Dispose calls do nothing.
    /// </summary>
    public class AnonymousDisposable : IDisposable
    {
        private bool disposed = false;
        private Action disposeFunc;

        public AnonymousDisposable(Action disposeFunc)
        {
            this.disposeFunc = disposeFunc;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                disposeFunc();
            }
        }

        private static IDisposable nullDisposable = null;
        /// <summary>
        /// A single shared no-op disposable, created on first use.
        /// </summary>
        public static IDisposable NullDisposable
        {
            get
            {
                if (nullDisposable == null)
                {
                    nullDisposable = new AnonymousDisposable(() => { });
                }
                return nullDisposable;
            }
        }
    }
}
