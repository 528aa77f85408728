/*
 * Helpers that join the latest values of two or three observables and pass them to one callback.
 * The callback first fires only after every input has produced a value, then again whenever any
 * input produces a new one.
 */
using System;
using System.Threading;
using System.Reactive.Linq;

namespace SollaZa.NewRecordingStudio.Controllers
{
	public static class Observing
	{
		public static IDisposable Subscribe2<T1,T2>(IObservable<T1> input1, IObservable<T2> input2, Action<T1,T2> action)
		{
			return input1.CombineLatest(input2, Tuple.Create)
				.Subscribe (combined => action(combined.Item1, combined.Item2));
		}
		
		public static void Subscribe2<T1,T2>(CancellationToken lifetime, IObservable<T1> input1, IObservable<T2> input2, Action<T1,T2> action)
		{
			var subscription = input1.CombineLatest(input2, Tuple.Create)
				.Subscribe (combined => action(combined.Item1, combined.Item2));
			
			// If the token is already cancelled, the registration runs at once and the
			// subscription is disposed immediately.
			lifetime.Register(subscription.Dispose);
		}
		
		public static IDisposable Subscribe3<T1,T2,T3>(IObservable<T1> input1, IObservable<T2> input2, IObservable<T3> input3, Action<T1,T2,T3> action)
		{
			return input1.CombineLatest(input2, input3, Tuple.Create)
				.Subscribe (combined => action(combined.Item1, combined.Item2, combined.Item3));
		}
	}
}
