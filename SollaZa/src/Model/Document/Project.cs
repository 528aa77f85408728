using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace SollaZa.Model.Document
{
    /// <summary>
    /// The document: the slides, the backdrops the user imported and the overlay settings.
    /// </summary>
    public class Project
    {
        private TemperatureScale temperatureScale = TemperatureScale.Celsius;
        private System.Drawing.Bitmap watermarkGDISource;
        // The BitmapSource made from watermarkGDISource, typed object so that the model also
        // loads where WPF is missing (the tests under Mono).
        private object watermarkImage;

        public event EventHandler TemperatureScaleChanged;

        public Project()
        {
            Maps = new ObservableCollection<Map>();
            UserBackdrops = new ObservableCollection<MapBackdrop>();
            NewsTickerText = "";
            Timestamp = "";
            WatermarkLocation = WatermarkLocation.BottomRight;
        }

        public ObservableCollection<Map> Maps { get; private set; }
        public ObservableCollection<MapBackdrop> UserBackdrops { get; private set; }

        public bool ShowNewsTicker { get; set; }
        public string NewsTickerText { get; set; }
        public bool ShowWatermark { get; set; }
        public WatermarkLocation WatermarkLocation { get; set; }
        public bool ShowTimestamp { get; set; }
        public string Timestamp { get; set; }

        public TemperatureScale TemperatureScale
        {
            get { return temperatureScale; }
            set
            {
                if (temperatureScale == value)
                {
                    return;
                }
                temperatureScale = value;
                if (TemperatureScaleChanged != null)
                {
                    TemperatureScaleChanged(this, EventArgs.Empty);
                }
            }
        }

        public BitmapSource WatermarkImage
        {
            get
            {
                if (watermarkImage == null && watermarkGDISource != null)
                {
                    watermarkImage = DrawingUtil.ToBitmapSource(watermarkGDISource);
                }
                return (BitmapSource)watermarkImage;
            }
            set
            {
                watermarkImage = value;
                watermarkGDISource = value == null ? null : value.ToBitmap();
            }
        }

        /// <summary>
        /// The watermark as a GDI bitmap (32 bits per pixel), the form it is saved and drawn in.
        /// </summary>
        public System.Drawing.Bitmap WatermarkGDISource
        {
            get { return watermarkGDISource; }
            set
            {
                watermarkGDISource = value;
                watermarkImage = null;
            }
        }
    }
}
