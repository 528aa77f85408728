using System.Windows;

namespace SollaZa.View
{
    public partial class CriticalRegionPicker : Window
    {
        public CriticalRegionPicker()
        {
            // Named elements such as imageCanvas and rectangle1 stay null until this runs.
            InitializeComponent();
        }
    }
}
