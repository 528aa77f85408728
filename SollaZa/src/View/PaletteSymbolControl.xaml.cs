using System.Windows.Controls;

namespace SollaZa.View
{
    /// <summary>
    /// A palette entry: its viewbox holds a SymbolView and carries the Symbol in its Tag.
    /// </summary>
    public partial class PaletteSymbolControl : UserControl
    {
        public PaletteSymbolControl()
        {
            InitializeComponent();
        }
    }
}
