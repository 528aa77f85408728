using System;
using System.Reactive.Subjects;

namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// Holds the latest value. FromNow replays the current value to each new subscriber and then
    /// emits every change.
    /// </summary>
    public class MemoryCell<T>
    {
        private BehaviorSubject<T> fromNow;
        private T currentValue;

        public IObservable<T> FromNow
        {
            get
            {
                return fromNow;
            }
        }

        public T Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                SetValue(value);
            }
        }

        public MemoryCell(T initialValue)
        {
            this.currentValue = initialValue;
            fromNow = new BehaviorSubject<T>(initialValue);
        }

        public void SetValue(T value)
        {
            // Setting a value equal to the current one, by object.Equals, emits nothing.
            if (!object.Equals(value, currentValue))
            {
                currentValue = value;
                fromNow.OnNext(value);
            }
        }

        public T GetValue()
        {
            return currentValue;
        }
    }
}
