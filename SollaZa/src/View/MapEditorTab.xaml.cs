using System.Windows;
using System.Windows.Controls;

namespace SollaZa.View
{
    /// <summary>
    /// Interaction logic for MapEditorTab.xaml
    /// </summary>
    public partial class MapEditorTab : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MapEditorTab()
        {
            // Builds the layout from XAML; editMapView, projectView and the slide buttons stay
            // null until this call returns.
            InitializeComponent();
        }
    }
}
