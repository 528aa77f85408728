using System;
using System.Reactive.Subjects;

namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// Holds a value that the code sets and others watch. CurrentAndFuture replays the current
    /// value to each new subscriber and then emits every change; setting an equal value, by
    /// object.Equals, emits nothing.
    /// </summary>
    public class ObservableValue<T>
    {
        private BehaviorSubject<T> currentAndFuture;

        public IObservable<T> CurrentAndFuture
        {
            get
            {
                return currentAndFuture;
            }
        }

        public T Value
        {
            get
            {
                return currentAndFuture.Value;
            }
            set
            {
                if (!object.Equals(value, currentAndFuture.Value))
                {
                    currentAndFuture.OnNext(value);
                }
            }
        }

        public ObservableValue(T initialValue)
        {
            currentAndFuture = new BehaviorSubject<T>(initialValue);
        }
    }
}
