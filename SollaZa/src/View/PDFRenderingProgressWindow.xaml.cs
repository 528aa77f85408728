using System.Windows;

namespace SollaZa.View
{
    /// <summary>
    /// Progress of a PDF import; PDFRendering fills DescriptionLabel and pbStatus (0 to 100) and
    /// handles cancelButton.
    /// </summary>
    public partial class PDFRenderingProgressWindow : Window
    {
        public PDFRenderingProgressWindow()
        {
            InitializeComponent();
        }
    }
}
