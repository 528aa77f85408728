using System.Windows;
using System.Windows.Controls;

namespace SollaZa.View
{
    public static class ImageExtensions
    {
        /// <summary>
        /// Vector from the image's top-left corner to its centre, in its laid-out size.
        /// </summary>
        public static Vector ImageCenter(this Image image)
        {
            return new Vector(image.ActualWidth / 2.0, image.ActualHeight / 2.0);
        }
    }
}
