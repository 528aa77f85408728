using System.Windows.Controls;

namespace SollaZa.View
{
    /// <summary>
    /// The editable slide with the project's overlays (watermark, timestamp, news ticker) on top.
    /// </summary>
    public partial class EditMapView : UserControl
    {
        public EditMapView()
        {
            InitializeComponent();
        }
    }
}
