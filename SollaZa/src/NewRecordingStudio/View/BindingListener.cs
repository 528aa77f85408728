using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace SollaZa.NewRecordingStudio.View {
    /// <summary>
    /// A helper to send data from a wpf control's dependency property to an observable value or other execution context.
    /// </summary>
    public static class BindingListener {
        /// <summary>
        /// Attaches a listener for changes to the specified value.
        /// </summary>
        public static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, ObservableValue<T> sink) {
            // Each overload writes the new value into the given sink and stays attached until the
            // lifetime token is cancelled.
            Listen<T>(lifetime, obj, property, x => { sink.Value = x; });
        }
        public static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, MemoryCell<T> sink) {
            Listen<T>(lifetime, obj, property, x => { sink.Value = x; });
        }
        public static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> handler) {
            var disposable = Listen(obj, property, handler);
            lifetime.Register(disposable.Dispose);
        }
        public static IDisposable Listen<T>(DependencyObject obj, DependencyProperty property, Action<T> handler) {
            bool firstTrigger = true;
            T lastValue = default(T);
            // A null value always reaches the handler, even when repeated; other values are passed
            // on only the first time, after a null, or when they differ from the last one passed.
            EventHandler internalHandler = (sender, args) => {
                var maybeValue = obj.GetValue(property);
                if (object.Equals(maybeValue, null)) {
                    firstTrigger = true;
                    handler(default(T));
                } else {
                    T value = (T)maybeValue;
                    if (firstTrigger || !object.Equals(value, lastValue)) {
                        firstTrigger = false;
                        lastValue = value;
                        handler(value);
                    }
                }
            };
            // If no descriptor is found, nothing is attached and the returned disposable does
            // nothing.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(property, obj.GetType());
            if (descriptor != null) {
                descriptor.AddValueChanged(obj, internalHandler);
            }
            return new AnonymousDisposable(() => {
                if (descriptor != null) {
                    descriptor.RemoveValueChanged(obj, internalHandler);
                    // Clearing the descriptor makes a second Dispose do nothing.
                    descriptor = null;
                }
            });
        }
    }
}
