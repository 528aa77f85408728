namespace SollaZa.View
{
    using System.Reactive.Linq;
    using System.Windows.Controls;
    using SollaZa.Misc;
    using SollaZa.Model;
    using SollaZa.ViewModel;
    using LorsaRix.Common.MVVM;
    using LorsaRix.Common.Support;

    /// <summary>
    /// Interaction logic for ProjectViewControl.xaml
    /// </summary>
    public partial class ProjectViewControl : UserControl
    {
        public ProjectViewControl()
        {
            // Builds the XAML tree; slideList and deleteSlideMenu stay null until this call
            // returns.
            this.InitializeComponent();
        }
    }
}
