using Microsoft.Win32;
using SollaZa.Model;
using SollaZa.Model.Document;
using SollaZa.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SollaZa.View
{
    /// <summary>
    /// Turns a picture file into a slide backdrop, with the user choosing its critical region.
    /// </summary>
    public static class BackgroundImporter
    {
        public static OpenFileDialog importDialog = ImagePickerHelper.BuildPicker();

        private static string LibraryFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SollaZa", "Backdrops"); }
        }

        /// <summary>
        /// A picker opened on the backdrop library: each library backdrop is written as a picture
        /// named after it, in a folder named after its category.
        /// </summary>
        public static OpenFileDialog GetLibraryDialog()
        {
            MapLibrary library = App.Current.MapLibrary;
            foreach (string category in library.GetCategories())
            {
                string folder = Path.Combine(LibraryFolder, category);
                Directory.CreateDirectory(folder);
                foreach (MapBackdrop backdrop in library.BackgroundsForCategory(category))
                {
                    backdrop.GDISource.Save(Path.Combine(folder, backdrop.Name + ".png"), System.Drawing.Imaging.ImageFormat.Png);
                }
            }

            OpenFileDialog dialog = ImagePickerHelper.BuildPicker();
            dialog.InitialDirectory = LibraryFolder;
            return dialog;
        }

        /// <summary>
        /// Returns the new backdrop, named after the file, or null when either dialog is cancelled.
        /// The critical region has the given aspect ratio (width / height).
        /// </summary>
        public static MapBackdrop ImportBackground(OpenFileDialog dialog, double aspectRatio)
        {
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            // Loaded at once so the file is not held open.
            BitmapDecoder decoder = BitmapDecoder.Create(new Uri(dialog.FileName, UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            BitmapSource image = decoder.Frames[0];

            CriticalRegionPicker picker = new CriticalRegionPicker(image, aspectRatio);
            picker.Owner = Application.Current.MainWindow;
            if (picker.ShowDialog() != true)
            {
                return null;
            }

            return new MapBackdrop(image, picker.CriticalRegion, Path.GetFileNameWithoutExtension(dialog.FileName), false);
        }
    }
}
