using System;
using System.Windows;

namespace SollaZa.Model.Document
{
    /// <summary>
    /// A symbol placed on a map. Position is in the units of MapViewPanel: heights of the
    /// backdrop's critical region, X from its centre and Y from its top.
    /// </summary>
    public class SymbolInstance
    {
        private Point position;
        private double angle;
        private string text;

        public event EventHandler<SymbolInstanceEventArgs> PositionChanged;
        public event EventHandler<SymbolInstanceEventArgs> AngleChanged;
        public event EventHandler<SymbolInstanceEventArgs> TextChanged;

        public SymbolInstance(Symbol symbol)
        {
            Symbol = symbol;
            text = symbol.DefaultText;
        }

        public Symbol Symbol { get; private set; }

        public Point Position
        {
            get { return position; }
            set
            {
                position = value;
                Raise(PositionChanged);
            }
        }

        /// <summary>
        /// In degrees, clockwise.
        /// </summary>
        public double Angle
        {
            get { return angle; }
            set
            {
                angle = value;
                Raise(AngleChanged);
            }
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                Raise(TextChanged);
            }
        }

        internal SymbolInstance Clone()
        {
            SymbolInstance copy = new SymbolInstance(Symbol);
            copy.position = position;
            copy.angle = angle;
            copy.text = text;
            return copy;
        }

        private void Raise(EventHandler<SymbolInstanceEventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new SymbolInstanceEventArgs());
            }
        }
    }
}
