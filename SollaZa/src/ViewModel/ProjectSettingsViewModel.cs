/*
 * Backs the project settings dialog: each property reads or writes a field of app.Project directly
 * and then sends a mediator message, so MainWindowViewModel re-reads its watermark, news ticker
 * and timestamp overlays. Opening and closing the dialog through IsOpen sends DisableAnimation or
 * EnableAnimation, which MainWindowViewModel and MapViewModel use to pause or resume the news
 * ticker and the map timers. On App.ProjectChanged every property is raised again so the dialog
 * shows the new project's values. These changes do not go through the command buffer, so they are
 * not part of undo.
 */
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SollaZa.ViewModel
{
    public class ProjectSettingsViewModel : ViewModelBase
    {
        Mediator mediator;
        App app;
        OpenFileDialog ofd;
        bool isOpen;
        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                // The message goes out before isOpen is stored, and every set sends one even when
                // the value is unchanged, so setting false resumes animation even if the dialog
                // was already closed.
                mediator.NotifyColleagues(value ? "DisableAnimation" : "EnableAnimation", null);

                isOpen = value;
                OnPropertyChanged("IsOpen");
            }
        }

        public BitmapSource WatermarkImage
        {
            get { return app.Project.WatermarkImage; }
        }

        public bool ShowWatermark
        {
            get
            {
                return app.Project.ShowWatermark;
            }
            set
            {
                app.Project.ShowWatermark = value;
                OnPropertyChanged("ShowWatermark");
                mediator.NotifyColleagues("WatermarkChanged", null);
            }
        }

        public Corner WatermarkCorner
        {
            // Corner and WatermarkLocation are converted by underlying value, so both enums must
            // give the four corners the same numbers.
            get { return (Corner)app.Project.WatermarkLocation; }
            set
            {
                app.Project.WatermarkLocation = (WatermarkLocation)value;
                OnPropertyChanged("WatermarkCorner");
                mediator.NotifyColleagues("WatermarkChanged", null);
            }
        }

        public bool ShowNewsTicker
        {
            get { return app.Project.ShowNewsTicker; }
            set
            {
                app.Project.ShowNewsTicker = value;
                OnPropertyChanged("ShowNewsTicker");
                mediator.NotifyColleagues("NewsTickerChanged", null);
            }
        }

        public string NewsTickerText
        {
            get { return app.Project.NewsTickerText; }
            set
            {
                app.Project.NewsTickerText = value;
                OnPropertyChanged("NewsTickerText");
                mediator.NotifyColleagues("NewsTickerChanged", null);
            }
        }

        RelayCommand importWatermarkCommand;
        public ICommand ImportWatermarkCommand
        {
            get
            {
                if (importWatermarkCommand == null)
                {
                    importWatermarkCommand = new RelayCommand((param) => { ImportWatermark(param); }, param => true);
                }
                return importWatermarkCommand;
            }
        }

        public bool ShowTimestamp
        {
            get { return app.Project.ShowTimestamp; }
            set
            {
                app.Project.ShowTimestamp = value;
                OnPropertyChanged("ShowTimestamp");
                mediator.NotifyColleagues("TimestampChanged", null);
            }
        }

        public string Timestamp
        {
            get { return app.Project.Timestamp; }
            set
            {
                app.Project.Timestamp = value;
                OnPropertyChanged("Timestamp");
                mediator.NotifyColleagues("TimestampChanged", null);
            }
        }

        public ProjectSettingsViewModel(Mediator mediator, App app)
        {
            this.mediator = mediator;
            this.app = app;
            app.ProjectChanged += app_ProjectChanged;
            // One picker is built up front and reused for every import.
            ofd = ImagePickerHelper.BuildPicker();
        }

        void app_ProjectChanged(object sender, ProjectChangeEventArgs e)
        {
            // All properties are raised without checking which ones changed, since every one of
            // them is read from app.Project.
            OnPropertyChanged("WatermarkImage");
            OnPropertyChanged("ShowWatermark");
            OnPropertyChanged("WatermarkCorner");
            OnPropertyChanged("ShowNewsTicker");
            OnPropertyChanged("NewsTickerText");
            OnPropertyChanged("ShowTimestamp");
            OnPropertyChanged("Timestamp");
        }

        private void ImportWatermark(object param)
        {
            // ShowDialog returns a nullable bool, and only true continues, so a cancelled or
            // closed picker leaves the watermark unchanged.
            if (ofd.ShowDialog() == true)
            {
                string path = ofd.FileName;
                // The picked file name is turned into an absolute Uri for the decoder.
                var decoder = BitmapDecoder.Create(new Uri(path, UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.Default);

                // This code is getting the first frame in an image.
                // For animated GIF files, they have more than 1 frame.
                // NOTE: Since we aren't using animated GIF files for this program we do this.
                BitmapSource img = decoder.Frames[0];
                app.Project.WatermarkImage = img;
                // The mediator message updates the overlay in the main window, and raising
                // WatermarkImage here updates the dialog's own preview.
                mediator.NotifyColleagues("WatermarkChanged", null);
                OnPropertyChanged("WatermarkImage");
            }
        }
    }
}
