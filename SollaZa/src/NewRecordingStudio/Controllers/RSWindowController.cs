/*
 * Owns the recording studio window's content and swaps it whenever the active screen in the shared
 * recording state changes. Each screen gets a fresh cancellation source, and its token is given to
 * that screen's controllers. Switching screens cancels the previous token before the new content
 * is built, and cancelling the window's lifetime cancels the current one. The setup and recording
 * screens also get a device controller from SetupScreenController or RecordingScreenController,
 * and its disposal is registered on the same token.
 */
using SollaZa.Model.Document;
using SollaZa.Rendering2;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.NewRecordingStudio.VideoRecording;
using SollaZa.NewRecordingStudio.View;
using MediaSources;
using System;
using System.Threading;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using D3DRenderer;
using System.Windows.Media.Imaging;

namespace SollaZa.NewRecordingStudio.Controllers
{
    public class RSWindowController
    {
        System.Windows.Input.Cursor pickCursor;
        RSWindow mainWindow;
        Capture2 capture;
        RecordingState recordingModel;
        /// <summary>
        /// Lifetime of the content now in the grid; it is replaced on every screen switch, so the
        /// window-lifetime callback cancels whichever source is current at that moment.
        /// </summary>
        CancellationTokenSource contentLifetime = new CancellationTokenSource();

        public RSWindowController(RSWindow window, CancellationToken windowLifetime, RecordingState recordingState, Capture2 capture)
        {
            mainWindow = window;
            this.capture = capture;
            this.recordingModel = recordingState;

            // Loaded once and shared by every setup screen built during the window's life.
            pickCursor = LoadCursor(new Uri("pack://application:,,,/View/Images/PickerTool.png", UriKind.Absolute));

            windowLifetime.Register(() =>
            {
                contentLifetime.Cancel();
            });

            recordingState.activeScreen.FromNow.Subscribe(
                windowLifetime,
                x => SetActiveScreen(x)
                );
        }

        static System.Windows.Input.Cursor LoadCursor(Uri uri)
        {
            var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.Default);
            // Only the first frame of the decoded image is used.
            return CursorBuilder.FromBitmap(decoder.Frames[0].ToBitmap());
        }

        void SetActiveScreen(RSScreen screen)
        {
            // Cancelling first runs the old screen's registered Dispose, e.g. closing the recorder
            // and capture feeds, before the new screen subscribes to the same capture.
            contentLifetime.Cancel();
            contentLifetime = new CancellationTokenSource();

            mainWindow.containerGrid.Children.Clear();

            var content = ContentForScreen(screen, contentLifetime.Token);
            mainWindow.containerGrid.Children.Add(content);
        }

        UIElement ContentForScreen(RSScreen screen, CancellationToken lifetime)
        {
            switch (screen)
            {
                case RSScreen.Setup:
                    return BuildSetupScreen(lifetime);

                case RSScreen.Recording:
                    return BuildRecordingScreen(lifetime);

                case RSScreen.PostRecording:
                    return BuildPostRecordingScreen(lifetime);

                default:
                    // Any enum value not listed here throws rather than leaving the grid empty.
                    throw new ArgumentException("Unknown screen type " + screen.ToString());
            }
        }

        UIElement BuildSetupScreen(CancellationToken lifetime)
        {
            var setupView = new RSSetup();
            var setupUIController = new SetupUIController(lifetime, recordingModel, pickCursor, setupView);


            // The first setup screen is built before the window is shown, so the handle is made here.
            var mainWindowHandle = new WindowInteropHelper(mainWindow).EnsureHandle();

            var setupController = SetupScreenController.Build(
                recordingModel,
                mainWindowHandle,
                capture
                );

            // Tears down the setup controller when the screen is switched or the window's lifetime
            // ends.
            lifetime.Register(setupController.Dispose);

            return setupView;
        }

        UIElement BuildRecordingScreen(CancellationToken lifetime)
        {
            var screen = new RSRecording();
            screen.countdown.Visibility = Visibility.Visible;
            // Uses the same duration that ShouldRecord in RecordingScreenController waits after
            // the transition time, so writing starts about when this countdown ends.
            screen.countdown.Start(RecordingStudioMain.CountdownDuration);
            screen.countdown.Complete += delegate { screen.countdown.Visibility = Visibility.Hidden; };

            var recordingUIController = new RecordingUIController(lifetime, recordingModel, screen);

            var recordingController = RecordingScreenController.Build(recordingModel, capture);

            // Disposing ends the capture feeds and closes the recorder if stop was never pressed.
            lifetime.Register(recordingController.Dispose);

            return screen;
        }

        UIElement BuildPostRecordingScreen(CancellationToken lifetime)
        {
            var screen = new PostRecordingScreen();

            PostRecordingController.Build(lifetime, screen, recordingModel);

            return screen;
        }
    }
}
