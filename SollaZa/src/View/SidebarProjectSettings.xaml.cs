/*
 * Code-behind for a sidebar user control; its constructor just loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace SollaZa.View
{
    /// <summary>
    /// Interaction logic for SidebarProjectSettings.xaml
    /// </summary>
    public partial class SidebarProjectSettings : UserControl
    {
        public SidebarProjectSettings()
        {
            // Builds the markup's elements, which stay null until this runs.
            this.InitializeComponent();
        }
    }
}
