using System.Windows;
using System.Windows.Controls;

namespace SollaZa.View
{
    /// <summary>
    /// Interaction logic for LoadingScreen.xaml
    /// </summary>
    public partial class LoadingScreen : UserControl
    {
        /// <summary>
        /// Create a new loading screen object.
        /// </summary>
        public LoadingScreen()
        {
            // Loads the XAML; it holds only an empty Grid, so nothing is drawn yet.
            InitializeComponent();
        }
    }

}
