/*
 * WPF user control whose content is defined entirely in its XAML markup.
 */
namespace SollaZa.View
{
    using System.Windows.Controls;
    using SollaZa.Model;
    using SollaZa.ViewModel;

    /// <summary>
    /// Interaction logic for ProjectViewControl.xaml
    /// </summary>
    public partial class ProjectViewControl : UserControl
    {
        public ProjectViewControl()
        {
            // Builds the element tree declared in XAML before the control is used.
            this.InitializeComponent();
        }
    }
}
