using System;

namespace SollaZa.Model.Document
{
    /// <summary>
    /// Holds no data. The sender is the instance that changed.
    /// </summary>
    public class SymbolInstanceEventArgs : EventArgs
    {
    }
}
