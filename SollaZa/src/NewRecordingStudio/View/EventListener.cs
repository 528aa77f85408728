/*
 * Attaches a delegate to an event looked up by name through reflection, and returns a disposable
 * that detaches it.
 */
using System;
using System.Threading;

namespace SollaZa.NewRecordingStudio.View {
    public static class EventListener {
        public static void Listen(CancellationToken lifetime, object target, string eventName, Delegate handler) {
            var disposable = Listen(target, eventName, handler);
            // If the token is already cancelled, Register runs Dispose at once, so the handler is
            // detached immediately.
            lifetime.Register(disposable.Dispose);
        }
        public static IDisposable Listen(object target, string eventName, Delegate handler) {
            var ev = target.GetType().GetEvent(eventName);
            ev.AddEventHandler(target, handler);
            return new AnonymousDisposable(() => {
                ev.RemoveEventHandler(target, handler);
            });
        }
    }
}
