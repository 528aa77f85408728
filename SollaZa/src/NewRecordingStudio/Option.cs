namespace SollaZa.NewRecordingStudio
{
    /// <summary>
    /// Shorthand constructors for Maybe.
    /// </summary>
    public static class Option
    {
        public static Maybe<T> Some<T>(T value)
        {
            return new Maybe<T>(value);
        }

        public static Maybe<T> None<T>()
        {
            return Maybe<T>.Empty;
        }
    }
}
