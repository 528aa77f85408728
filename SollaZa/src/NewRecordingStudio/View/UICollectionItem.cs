namespace SollaZa.NewRecordingStudio.View
{
    /// <summary>
    /// An item of a list or combo box: the key identifies it, the value is what the list shows.
    /// </summary>
    public class UICollectionItem<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }

        public UICollectionItem(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        // Lists without a template show the item by its value.
        public override string ToString()
        {
            return Value?.ToString();
        }
    }
}
