/*
 * Carries a Symbol to event handlers; the symbol is set once, in the constructor, and is read-only
 * outside the class.
 */
using SollaZa.Model.Document;
using SollaZa.ViewModel;
using System;

namespace SollaZa.View
{
    public class PaletteActionEventArgs : EventArgs
    {
        public Symbol Symbol { get; private set; }

        public PaletteActionEventArgs(Symbol symbol)
        {
            Symbol = symbol;
        }
    }
}
