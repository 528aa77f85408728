using System;
using System.Reactive.Disposables;

namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// Holds two disposables, either of which may be null. Chaining with + nests instances, so
    /// disposal runs in the order the items were added.
    /// </summary>
    public class CompositeDisposable : IDisposable
    {
        private IDisposable first;
        private IDisposable second;

        public static CompositeDisposable Empty
        {
            // A new instance on each access, so chaining from Empty never shares state.
            get { return new CompositeDisposable(null, null); }
        }

        public CompositeDisposable(IDisposable first, IDisposable second)
        {
            this.first = first;
            this.second = second;
        }

        public void Dispose()
        {
            if (first != null)
            {
                first.Dispose();
            }

            if (second != null)
            {
                second.Dispose();
            }
        }

        public static CompositeDisposable operator+(CompositeDisposable first, IDisposable second)
        {
            return new CompositeDisposable(first, second);
        }
    }
}
