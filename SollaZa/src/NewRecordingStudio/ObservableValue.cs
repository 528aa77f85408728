using System;

namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// A MemoryCell under the name the recording state and the bindings use: CurrentAndFuture is
    /// its FromNow.
    /// </summary>
    public class ObservableValue<T> : MemoryCell<T>
    {
        public IObservable<T> CurrentAndFuture
        {
            get
            {
                return FromNow;
            }
        }

        public ObservableValue(T initialValue)
            : base(initialValue)
        {
        }
    }
}
