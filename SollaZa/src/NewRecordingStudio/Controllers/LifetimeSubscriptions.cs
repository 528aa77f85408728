using System;
using System.Threading;

namespace SollaZa.NewRecordingStudio.Controllers
{
    public static class LifetimeSubscriptions
    {
        /// <summary>
        /// Subscribes onNext until the lifetime token is cancelled, like Observing.Subscribe2.
        /// </summary>
        public static void Subscribe<T>(this IObservable<T> source, CancellationToken lifetime, Action<T> onNext)
        {
            var subscription = ObservableExtensions.Subscribe(source, onNext);
            lifetime.Register(subscription.Dispose);
        }
    }
}
