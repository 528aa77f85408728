/*
 * Code-behind that only loads the control's XAML markup.
 */
namespace SollaZa.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SidebarBackgroundPicker.xaml
    /// </summary>
    public partial class SidebarBackgroundPicker : UserControl
    {
        public SidebarBackgroundPicker()
        {
            // Must run before any named XAML element is accessed.
            this.InitializeComponent();
        }
    }
}
