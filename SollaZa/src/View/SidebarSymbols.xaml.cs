using System.Windows;
using System.Windows.Controls;

namespace SollaZa.View
{
    /// <summary>
    /// Interaction logic for SidebarSymbols.xaml
    /// </summary>
    public partial class SidebarSymbols : UserControl
    {
        public SidebarSymbols()
        {
            // Creates categoriesCombo, symbolPalette and symbolScale from the XAML; they are null
            // before this.
            InitializeComponent();
        }
    }
}
