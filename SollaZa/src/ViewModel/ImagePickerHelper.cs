using Microsoft.Win32;
using System;
using System.Text;
using System.Windows;
using System.Resources;
using System.Reflection;

namespace SollaZa.ViewModel
{
    /// <summary>
    /// Builds the file picker used wherever the user chooses a single image.
    /// </summary>
    public static class ImagePickerHelper
    {
        /// <summary>
        /// Creates an OpenFileDialog configured to pick images. 
        /// Sets it up so you can't pick multiple files. 
        /// Sets it so that the only file filter it has is "all images", which would be *.bmp, *.png, *.jpg, *.jpeg, *.tif, *.gif.
        /// </summary>
        public static OpenFileDialog BuildPicker()
        {
            ResourceManager resourceManager = new ResourceManager("SollaZa.View.StringTable", Assembly.GetExecutingAssembly());
            string allTypes = "*.bmp; *.png; *.jpg; *.jpeg; *.tif; *.gif";
            // The description shows the patterns in brackets, and the same list follows the pipe
            // as the actual filter. An example is "All images(*.bmp; ...)|*.bmp; ...".
            string filter = resourceManager.GetString("allImagesDescription") + "(" + allTypes + ")|" + allTypes;


            OpenFileDialog picker = new OpenFileDialog();
            picker.Multiselect = false;
            picker.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            picker.Filter = filter;
            // A value of 0 would not select a valid entry.
            picker.FilterIndex = 1; // Filters are 1-indexed in .NET
            return picker;
        }
    }
}
