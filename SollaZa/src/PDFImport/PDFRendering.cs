using System;
using Microsoft.Win32;
using System.Threading;
using SollaZa.View;
using SollaZa.ViewModel;
using SollaZa.Model.Commands;

namespace SollaZa.PDFImport
{
    public static class PDFRendering
    {
        public static void ImportPDF()
        {
            var result = GetNewPDFLocation();
            if (result.Item2)
            {
                ImportPDFWithWindow(result.Item1);
            }
        }

        private static Tuple<string, bool> GetNewPDFLocation()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "PDF Files (.pdf)|*.pdf";
            dialog.FilterIndex = 1;
            dialog.Multiselect = false;

            if (dialog.ShowDialog() == true)
            {
                return Tuple.Create(dialog.FileName, true);
            }

            return Tuple.Create("", false);
        }

        /// <summary>
        /// Shows a modal progress window. Each converted page adds a new slide and sets it as that
        /// slide's background.
        /// </summary>
        private static void ImportPDFWithWindow(string pdfLocation)
        {
            var renderingCancellation = new CancellationTokenSource();
            var progressWindow = new PDFRenderingProgressWindow();

            Action<Model.Document.MapBackdrop, int, int> progressCallback = (mapBackdrop, index, pageCount) =>
            {
                // The backdrop is applied to whatever map is selected after the slide is added.
                CreateSlide();

                var command = new SetSlideBackgroundCommand(App.Current.GetSelectedMap(), mapBackdrop);
                App.Current.CommandBuffer.Apply(command);

                progressWindow.DescriptionLabel.Content =
                    string.Format("Converting PDF... {0}/{1}", index + 1, pageCount);

                // Example: index 2 of 10 pages shows "3/10" and 30%.
                progressWindow.pbStatus.Value = (float)(index + 1) / pageCount * 100.0f;
            };

            // Work starts only once the window is visible, so progress updates have a rendered
            // window to update.
            progressWindow.ContentRendered += (a,b) =>
            {
                PDFRenderer.Render(pdfLocation,
                    renderingCancellation.Token,
                    progressCallback,
                    () => progressWindow.Close()
                );
            };

            progressWindow.cancelButton.Click += (a, b) =>
            {
                renderingCancellation.Cancel();
                // Closes right away without waiting for the worker. The completion callback will
                // call Close again later.
                progressWindow.Close();
            };

            progressWindow.ShowDialog();
        }

        private static void CreateSlide()
        {
            MainWindowViewModel viewModel = App.Current.viewModel;
            if (viewModel != null)
            {
                if (viewModel.AddSlideCommand.CanExecute(null))
                {
                    viewModel.AddSlideCommand.Execute(null);
                }
            }
        }
    }
}
