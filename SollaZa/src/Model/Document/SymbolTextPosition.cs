namespace SollaZa.Model.Document
{
    /// <summary>
    /// Where a symbol's text is drawn: over the image, or beside it on the left or right.
    /// </summary>
    public enum SymbolTextPosition
    {
        Center,
        Left,
        Right
    }
}
