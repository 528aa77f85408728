using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SollaZa.View
{
    public partial class CriticalRegionPicker : Window
    {
        private BitmapSource image;
        private double aspectRatio;
        // Display pixels per image pixel.
        private double scale = 1.0;
        private Point? dragStart;
        private Rect dragStartRegion;
        private bool moving;

        /// <summary>
        /// The chosen region in image pixels, always of the requested aspect ratio.
        /// </summary>
        public Rect CriticalRegion { get; private set; }

        public CriticalRegionPicker()
        {
            // Named elements such as imageCanvas and rectangle1 stay null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// Shows the image with the largest centred region of the aspect ratio (width / height)
        /// that fits in it; the user drags it to move it, or drags outside it to draw a new one.
        /// </summary>
        public CriticalRegionPicker(BitmapSource image, double aspectRatio) : this()
        {
            this.image = image;
            this.aspectRatio = aspectRatio;
            Width = 800;
            Height = 600;
            textBlock1.Margin = new Thickness(8);
            textBlock1.Text = "Drag the frame over the part of the picture that must always be seen, or drag outside it to draw a new one.";
            mapImage.Source = image;

            double w = Math.Min(image.PixelWidth, image.PixelHeight * aspectRatio);
            double h = w / aspectRatio;
            CriticalRegion = new Rect((image.PixelWidth - w) / 2.0, (image.PixelHeight - h) / 2.0, w, h);

            imageCanvas.Background = System.Windows.Media.Brushes.Transparent;
            imageCanvas.SizeChanged += delegate { ShowRegion(); };
            imageCanvas.MouseLeftButtonDown += imageCanvas_MouseLeftButtonDown;
            imageCanvas.MouseMove += imageCanvas_MouseMove;
            imageCanvas.MouseLeftButtonUp += delegate { imageCanvas.ReleaseMouseCapture(); dragStart = null; };
        }

        // Fits the image into the canvas and draws the region over it.
        private void ShowRegion()
        {
            if (image == null || imageCanvas.ActualWidth <= 0 || imageCanvas.ActualHeight <= 0)
            {
                return;
            }
            scale = Math.Min(imageCanvas.ActualWidth / image.PixelWidth, imageCanvas.ActualHeight / image.PixelHeight);
            mapImage.Width = image.PixelWidth * scale;
            mapImage.Height = image.PixelHeight * scale;
            Canvas.SetLeft(rectangle1, CriticalRegion.X * scale);
            Canvas.SetTop(rectangle1, CriticalRegion.Y * scale);
            rectangle1.Width = CriticalRegion.Width * scale;
            rectangle1.Height = CriticalRegion.Height * scale;
        }

        // Mouse position in image pixels, kept inside the image.
        private Point ImagePoint(MouseEventArgs e)
        {
            Point p = e.GetPosition(imageCanvas);
            return new Point(Math.Max(0, Math.Min(image.PixelWidth, p.X / scale)), Math.Max(0, Math.Min(image.PixelHeight, p.Y / scale)));
        }

        void imageCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStart = ImagePoint(e);
            dragStartRegion = CriticalRegion;
            moving = CriticalRegion.Contains(dragStart.Value);
            imageCanvas.CaptureMouse();
        }

        void imageCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null)
            {
                return;
            }
            Point p = ImagePoint(e);
            Vector d = p - dragStart.Value;
            if (moving)
            {
                double x = Math.Max(0, Math.Min(image.PixelWidth - dragStartRegion.Width, dragStartRegion.X + d.X));
                double y = Math.Max(0, Math.Min(image.PixelHeight - dragStartRegion.Height, dragStartRegion.Y + d.Y));
                CriticalRegion = new Rect(x, y, dragStartRegion.Width, dragStartRegion.Height);
            }
            else
            {
                // The width follows the mouse; the height keeps the aspect ratio and both stay
                // inside the image on the side the mouse moved to.
                double roomX = d.X >= 0 ? image.PixelWidth - dragStart.Value.X : dragStart.Value.X;
                double roomY = d.Y >= 0 ? image.PixelHeight - dragStart.Value.Y : dragStart.Value.Y;
                double w = Math.Min(Math.Max(Math.Abs(d.X), Math.Abs(d.Y) * aspectRatio), Math.Min(roomX, roomY * aspectRatio));
                double h = w / aspectRatio;
                if (w < 1)
                {
                    return;
                }
                CriticalRegion = new Rect(d.X >= 0 ? dragStart.Value.X : dragStart.Value.X - w, d.Y >= 0 ? dragStart.Value.Y : dragStart.Value.Y - h, w, h);
            }
            ShowRegion();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
