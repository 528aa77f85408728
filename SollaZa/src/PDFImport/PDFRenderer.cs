using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using System.IO;
using Apitron.PDF.Rasterizer;
using System.Drawing;
using System.Threading;

namespace SollaZa.PDFImport
{
    public static class PDFRenderer
    {
        /// <summary>
        /// Must be called on the UI thread: that dispatcher is captured to deliver pages. completed
        /// runs after the loop ends, whether it finished, was cancelled or failed; a failure's
        /// message is shown after it.
        /// </summary>
        public static void Render(string path, CancellationToken cancellation, Action<Model.Document.MapBackdrop, int, int> callback, Action completed)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            
            worker.RunWorkerCompleted += (sender, args) =>
            {
                completed();
                if (args.Error != null)
                {
                    System.Windows.MessageBox.Show(args.Error.Message);
                }
            };

            cancellation.Register(() =>
            {
                worker.CancelAsync();
            });

            worker.DoWork += (s, e) =>
            {
                // The stream stays open for the whole loop because pages are read from the
                // document lazily. Reading is all it needs, so a read-only file or one open in
                // another program imports too.
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {

                    var document = new Document(fileStream);

                    for (int i = 0; i < document.Pages.Count; i++)
                    {
                        Page page = document.Pages[i];

                        var bitmapSlide = GenerateBitmapFromPage(page);

                        // Cancellation is checked only after a page has been rendered, so that
                        // page is discarded and the wait can last one full page.
                        if (worker.CancellationPending)
                        {
                            bitmapSlide.Dispose();
                            e.Cancel = true;
                            break;
                        }

                        // Invoke is synchronous, so the callback finishes before the next page
                        // starts and the captured i still holds this page's index.
                        dispatcher.Invoke(new Action(() =>
                        {
                            var bitmap = DrawingUtil.ToBitmapSource(bitmapSlide);

                            var mapBackdrop = new Model.Document.MapBackdrop(bitmap,
                                new System.Windows.Rect(0, 0, bitmap.Width, bitmap.Height),
                                "",
                                false);

                            callback(mapBackdrop, i, document.Pages.Count);
                        }));
                        bitmapSlide.Dispose();
                    }
                }
            };

            worker.RunWorkerAsync();
        }

        private static Bitmap GenerateBitmapFromPage(Page page)
        {
            // Renders at the page's own point size, then scales through DrawingUtil.
            using (var bitmapSlide = page.Render((int)page.Width, (int)page.Height, new Apitron.PDF.Rasterizer.Configuration.RenderingSettings(), null))
            {
                return DrawingUtil.ScaledBitmap(bitmapSlide);
            }
        }
    }
}
