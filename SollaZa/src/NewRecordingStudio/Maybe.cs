using System;

namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// An optional value. Empty is one shared instance per T, and a constructed Maybe always has a
    /// value, even a null one.
    /// </summary>
    public class Maybe<T>
    {
        public static readonly Maybe<T> Empty = new Maybe<T>();

        private readonly bool hasValue;
        private readonly T value;

        public bool HasValue
        {
            get { return hasValue; }
        }

        public T Value
        {
            get
            {
                if(!hasValue)
                {
                    throw new InvalidOperationException("Can't access value when maybe is empty");
                }

                return value;
            }
        }

        public Maybe(T value)
        {
            this.value = value;
            this.hasValue = true;
        }

        private Maybe()
        {
            this.value = default(T);
            this.hasValue = false;
        }

        public override string ToString()
        {
            return ToString(x => x == null ? "null" : x.ToString());
        }

        public string ToString(Func<T, string> valueToString)
        {
            if (!hasValue)
            {
                return "None<" + typeof(T).ToString() + ">";
            }
            else
            {
                return "Some(" + valueToString(value) + ")";
            }
        }

        public override int GetHashCode()
        {
            if (!hasValue)
            {
                return hasValue.GetHashCode();
            }
            else
            {
                return hasValue.GetHashCode() ^ (value == null ? 0 : value.GetHashCode());
            }
        }

        public override bool Equals(object obj)
        {
            // A bare T compares equal to a Maybe holding an equal value, so Some(5).Equals(5) is
            // true. Null equals nothing.
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType().Equals(typeof(T)))
            {
                if (hasValue)
                {
                    return value.Equals(obj);
                }
                else
                {
                    return false;
                }
            }
            else if (!obj.GetType().Equals(this.GetType()))
            {
                return false;
            }

            Maybe<T> other = (Maybe<T>) obj;

            // Two empty Maybes of the same T are equal.
            if (!hasValue && !other.hasValue)
            {
                return true;
            }
            else if (hasValue && other.hasValue)
            {
                return value.Equals(other.value);
            }
            else
            {
                return false;
            }
        }
    }

    public static class MaybeExtensions
    {
        /// <summary>
        /// Applies func only when there is a value. Otherwise the result is the empty Maybe of the
        /// return type.
        /// </summary>
        public static Maybe<TReturn> IfNotEmpty<TIn, TReturn>(this Maybe<TIn> input, Func<TIn, TReturn> func)
        {
            if (!input.HasValue)
            {
                return Maybe<TReturn>.Empty;
            }

            return new Maybe<TReturn>(func(input.Value));
        }

        /// <summary>
        /// A null reference gives Empty. A value type is never null, so it always gives Some.
        /// </summary>
        public static Maybe<T> ToMaybe<T>(this T value)
        {
            if (value != null)
            {
                return new Maybe<T>(value);
            }
            else
            {
                return Maybe<T>.Empty;
            }
        }
    }
}
