/*
 * Binds the controls of a recording setup screen to a RecordingState model in both directions. The
 * constructor fills the fixed choice lists and then subscribes to model values to push them into
 * controls. It also listens to control properties and events, writing the user's choices back to
 * the model. Captured local flags and a replaceable linked token carry state between handlers:
 * isPicking, suspendFormatNotify, suspendFpsNotify, and the compositing sub-option token. The
 * print button renders the last preview frame, copies it into a GDI+ bitmap and prints it through
 * a print dialog.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SollaZa.NewRecordingStudio.View;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.Rendering2;
using LorsaRix;
using MediaSources;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using PixelFormat = System.Drawing.Imaging.PixelFormat;


namespace SollaZa.NewRecordingStudio.Controllers
{
    public class SetupUIController
    {
        /// <summary>
        /// CopyFrame on this cache is applied to every non-null setup video frame, and its result
        /// becomes the feed image's source.
        /// </summary>
        FrameCache frameCache = new FrameCache();
        /// <summary>
        /// Calls kernel32's RtlMoveMemory, a raw byte copy between two native addresses;
        /// VideoFrameToBitmap uses it to fill locked bitmap memory.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        /// <summary>
        /// Every model subscription and BindingListener or EventListener call made here is given
        /// lifetime or a token linked to it.
        /// </summary>
        public SetupUIController(CancellationToken lifetime, RecordingState model, Cursor pickCursor, RSSetup setup)
        {
            // video settings
            setup.videoQuality.Items.Add(360);
            setup.videoQuality.Items.Add(480);
            setup.videoQuality.Items.Add(720);
            setup.videoQuality.Items.Add(1080);
            // The entries are output heights. 480 is only the starting selection; the outputHeight
            // subscription below replaces it when the model reports another height, and the
            // SelectedItem listener writes choices back to outputHeight.
            setup.videoQuality.SelectedItem = 480;

            // compositing modes
            setup.compositingModeMain.Items.Add(CompositingMode.ChromaKey);
            setup.compositingModeMain.Items.Add(CompositingMode.SplitScreen);
            setup.compositingModeMain.Items.Add(CompositingMode.PictureInPicture);

            // Hidden, unlike Collapsed, keeps the button's layout space when photo booth mode is
            // off.
            if (!App.Current.enablePhotoBooth)
            {
                setup.printPhotoButton.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                setup.printPhotoButton.Visibility = System.Windows.Visibility.Visible;
            }

            //setup autocue control
            setup.autocue.ClearSlides();
 
            // Slides are read once from the model's current value after clearing, so later changes
            // to setupAutocueText are not shown here.
            foreach (var setupAutocueText in model.setupAutocueText.Value)
            {
                setup.autocue.AddSlide(setupAutocueText.Item1, setupAutocueText.Item2);
            }

            // The autocue starts playing as soon as the screen is built, without the intro.
            setup.autocue.Play(skipIntro: true, firstSlideOnly: false);


            // Starts as null, so the first compositing mode received always builds the sub-option
            // combo.
            CompositingMode? lastMode = null;
            // Replaced by a fresh token linked to lifetime each time the compositing type changes.
            var compositingModeSubscription = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
            model.compositingMode.FromNow.Subscribe(lifetime, value =>
                {
                    // Recomputed on every notification, even when only the split side or corner
                    // changed.
                    setup.chromaOptionsCanvas.Visibility = (value.Type == CompositingMode.ChromaKey) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    // A change of SplitScreenMode or PipCorner alone leaves the sub-combo and its
                    // handlers in place; only a new Type rebuilds them.
                    if (!value.Type.Equals(lastMode))
                    {
                        lastMode = value.Type;

                        // Cancelling here drops the sub-selection subscription and listener for the
                        // previous mode before new ones are made. Without it, the old handlers would
                        // keep pushing values into the rebuilt combo and the model. The token also
                        // ends with the lifetime.
                        compositingModeSubscription.Cancel();
                        compositingModeSubscription = CancellationTokenSource.CreateLinkedTokenSource(lifetime);

                        // Items are emptied here and refilled below for the new type, so the combo
                        // never mixes split-screen sides with corners.
                        setup.compositingModeSub.Items.Clear();

                        if (value.Type == CompositingMode.ChromaKey)
                        {
                            // Chroma key has no sub-option, so the combo is hidden and no sub
                            // handlers are attached under the new token.
                            setup.compositingModeSub.Visibility = Visibility.Collapsed;
                        }
                        else if (value.Type == CompositingMode.SplitScreen)
                        {
                            setup.compositingModeSub.Visibility = Visibility.Visible;
                            setup.compositingModeSub.Items.Add(SplitScreenMode.VideoOnLeft);
                            setup.compositingModeSub.Items.Add(SplitScreenMode.VideoOnRight);
                            // The check reads the model's current type at delivery time, so a
                            // value arriving after a switch away from split screen is not pushed
                            // into the combo.
                            model.compositingMode.FromNow.Subscribe(compositingModeSubscription.Token,
                                x =>
                                {
                                    if (model.compositingMode.Value.Type == CompositingMode.SplitScreen)
                                    {
                                        setup.compositingModeSub.SelectedValue = x.SplitScreenMode;
                                    }
                                });
                            // Copies Type and PipCorner from the current mode and changes only the
                            // side. For example, {SplitScreen, VideoOnLeft, BottomRight} with
                            // VideoOnRight picked becomes {SplitScreen, VideoOnRight,
                            // BottomRight}; if that update reaches the outer handler, the type is
                            // unchanged and nothing is rebuilt.
                            BindingListener.Listen(compositingModeSubscription.Token, setup.compositingModeSub, Selector.SelectedItemProperty, (SplitScreenMode subValue) =>
                                {
                                    model.compositingMode.Value = new RecordingCompositingMode
                                    {
                                        Type = model.compositingMode.Value.Type,
                                        SplitScreenMode = subValue,
                                        PipCorner = model.compositingMode.Value.PipCorner,
                                    };
                                });
                        }
                        else if (value.Type == CompositingMode.PictureInPicture)
                        {
                            // Picture-in-picture offers the four corners in place of the two split
                            // sides.
                            setup.compositingModeSub.Visibility = Visibility.Visible;
                            setup.compositingModeSub.Items.Add(PipCorner.BottomLeft);
                            setup.compositingModeSub.Items.Add(PipCorner.BottomRight);
                            setup.compositingModeSub.Items.Add(PipCorner.TopLeft);
                            setup.compositingModeSub.Items.Add(PipCorner.TopRight);
                            model.compositingMode.FromNow.Subscribe(compositingModeSubscription.Token,
                                x =>
                                {
                                    if (model.compositingMode.Value.Type == CompositingMode.PictureInPicture)
                                    {
                                        setup.compositingModeSub.SelectedValue = x.PipCorner;
                                    }
                                });
                            // Mirrors the split-screen case: Type and SplitScreenMode are kept and
                            // only the corner is replaced.
                            BindingListener.Listen(compositingModeSubscription.Token, setup.compositingModeSub, Selector.SelectedItemProperty, (PipCorner subValue) =>
                                {
                                    model.compositingMode.Value = new RecordingCompositingMode
                                    {
                                        Type = model.compositingMode.Value.Type,
                                        SplitScreenMode = model.compositingMode.Value.SplitScreenMode,
                                        PipCorner = subValue,
                                    };
                                });
                        }
                        else
                        {
                            // Any type other than the three handled ones throws inside the
                            // subscription handler.
                            throw new NotImplementedException("unrecognized compositing mode " + value.Type);
                        }
                    }
                });

            // ListSync2 receives the camera list as (id, label) pairs along with the selected id.
            Action<IEnumerable<Tuple<int, string>>, Maybe<int>> cameraTypesChanged = (cameras, selection) =>
                ListSync2.SetState(setup.cameraCombo, cameras, selection);
            // Subscribe2 is given both the camera list stream and the selected camera stream;
            // cameraTypesChanged takes one value of each.
            Observing.Subscribe2(lifetime, model.availableCameras.CurrentAndFuture, model.selectedCamera.FromNow, cameraTypesChanged);
            // A null item means nothing is selected and becomes an empty selection.
            BindingListener.Listen(lifetime, setup.cameraCombo, Selector.SelectedItemProperty,
                (UICollectionItem<int, string> item) => model.selectedCamera.Value = item == null
                    ? Maybe<int>.Empty
                    : item.Key.ToMaybe());

            // Raised while ListSync2 rewrites the resolution combo, so SelectedItem changes caused
            // by a model update are not written back as a user choice.
            bool suspendFormatNotify = false;
            Action<IEnumerable<Tuple<Size, string>>, Maybe<VideoStreamFormat>> formatsChanged = (resolutions, selection) =>
                {
                    suspendFormatNotify = true;
                    // The selected format is reduced to its size to match the combo keys; a
                    // 640x480 format selects Size(640, 480).
                    ListSync2.SetState(setup.resolutionCombo, resolutions,
                                       selection.IfNotEmpty(x => new Size(x.Width, x.Height)));
                    suspendFormatNotify = false;
                };
            Observing.Subscribe2(lifetime, model.availableResolutions.CurrentAndFuture, model.selectedCameraFormat.FromNow, formatsChanged);
            BindingListener.Listen(lifetime, setup.resolutionCombo, Selector.SelectedItemProperty,
                (UICollectionItem<Size, string> item) =>
                {
                    // User choices go to cameraResolutionSelection, not to selectedCameraFormat,
                    // which only drives the combo.
                    if (!suspendFormatNotify)
                        model.cameraResolutionSelection.Value = item == null
                            ? Maybe<Size>.Empty
                            : item.Key.ToMaybe();
                });

            // Plays the same role for the frame rate combo as suspendFormatNotify does for
            // resolutions.
            bool suspendFpsNotify = false;
            Action<IEnumerable<double>, Maybe<double>> fpsChanged = (framerates, selection) =>
                {
                    suspendFpsNotify = true;
                    // Each rate becomes its own key with a label, so 30 shows as "30fps"; ToList
                    // materializes the pairs before the sync.
                    ListSync2.SetState(setup.fpsCombo,
                                       framerates.Select(x => new Tuple<double, string>(x, x + "fps")).ToList(),
                                       selection);
                    suspendFpsNotify = false;
                };
            Observing.Subscribe2(lifetime, model.availableFramerates.CurrentAndFuture, model.selectedFramerate.FromNow, fpsChanged);
            BindingListener.Listen(lifetime, setup.fpsCombo, Selector.SelectedItemProperty,
                (UICollectionItem<double, string> item) =>
                {
                    if (!suspendFpsNotify)
                        model.selectedFramerate.Value = item == null
                            ? Maybe<double>.Empty
                            : item.Key.ToMaybe();
                });

            
            // The main combo follows the model's type only; sub-options are handled by the
            // subscription above.
            model.compositingMode.FromNow.Subscribe(lifetime, x => setup.compositingModeMain.SelectedValue = x.Type);

            model.scriptSpeed.FromNow.Subscribe(lifetime,
                                                  speed => setup.autocueSpeedSlider.Value = speed);

            // The same speed value drives both the slider position and the autocue's words per
            // minute.
            model.scriptSpeed.FromNow.Subscribe(lifetime,
                                                  speed => setup.autocue.WordsPerMinute = speed);

            // Unlike most of the bindings here, volume uses CurrentAndFuture rather than FromNow.
            model.setupAudioVolume.CurrentAndFuture.Subscribe(lifetime,
                                       volume => setup.audioVolume.Value = volume);

            model.setupVideoFrame.Subscribe(lifetime, frame =>
            {
                if (frame != null)
                {
                    // Clearing Source first makes the next assignment a property change even if
                    // CopyFrame returns the same image object.
                    setup.feedImage.Source = null;
                    setup.feedImage.Source = frameCache.CopyFrame(frame);
                    setup.feedImage.InvalidateVisual();
                }
            });

            // The mic combo is kept in sync the same way as the camera combo; its listener is set
            // up further down.
            Action<IEnumerable<Tuple<int, string>>, Maybe<int>> audioInputsChanged = (audioDevices, selection) =>
                ListSync2.SetState(setup.micCombo, audioDevices, selection);
            Observing.Subscribe2(lifetime, model.availableAudioInputs.CurrentAndFuture, model.selectedAudioDevice.FromNow, audioInputsChanged);

            model.chromaColor.FromNow.Subscribe(lifetime,
                x => setup.chromaColor.Fill = new SolidColorBrush(x));

            // SelectedItem is assigned only when the heights differ, which avoids a redundant
            // selection change reaching the videoQuality listener.
            model.outputHeight.FromNow.Subscribe(lifetime, x =>
                {
                    if ((int)setup.videoQuality.SelectedItem != x)
                        setup.videoQuality.SelectedItem = x;
                });
                
            
            model.chromaTolerance.FromNow.Subscribe(lifetime,
                value => setup.toleranceSlider.Value = value);

            model.chromaSmoothness.FromNow.Subscribe(lifetime,
                value => setup.smoothnessSlider.Value = value);
            
            // Together with the scriptSpeed subscriptions above, this makes the speed slider a
            // two-way binding.
            BindingListener.Listen(lifetime, setup.autocueSpeedSlider, RangeBase.ValueProperty, model.scriptSpeed);

            // SplitScreenMode and PipCorner are carried over, so switching to chroma key and back
            // restores the previous side or corner.
            BindingListener.Listen(lifetime, setup.compositingModeMain, Selector.SelectedItemProperty,
                (CompositingMode value) =>
                {
                    model.compositingMode.Value = new RecordingCompositingMode
                        {
                            Type = value,
                            SplitScreenMode = model.compositingMode.Value.SplitScreenMode,
                            PipCorner = model.compositingMode.Value.PipCorner
                        };
                });
           
            BindingListener.Listen(lifetime, setup.toleranceSlider, RangeBase.ValueProperty, model.chromaTolerance);
            BindingListener.Listen(lifetime, setup.smoothnessSlider, RangeBase.ValueProperty, model.chromaSmoothness);
            // The selected height is written straight into outputHeight.
            BindingListener.Listen(lifetime, setup.videoQuality, Selector.SelectedItemProperty, model.outputHeight);
            BindingListener.Listen(lifetime, setup.micCombo, Selector.SelectedItemProperty,
                (UICollectionItem<int, string> item) => model.selectedAudioDevice.Value = item == null
                    ? Maybe<int>.Empty
                    : item.Key.ToMaybe());

            // IsPressed turns true on press and false on release; only the true transition emits
            // startRecording.
            BindingListener.Listen(lifetime, setup.recordButton, ButtonBase.IsPressedProperty, (bool x) =>
            {
                if (x)
                    model.startRecording.OnNext(Unit.Value);
            });

            // When the script reaches its end, playback is restarted without the intro.
            EventListener.Listen(lifetime, setup.autocue, "ReachedEnd", new EventHandler((object a, EventArgs b) =>
                {
                    setup.autocue.Play(skipIntro: true, firstSlideOnly: false);
                }));


            EventListener.Listen(lifetime, setup.settingsButton, "Click", new RoutedEventHandler((object a, RoutedEventArgs b) =>
                {
                    model.showVideoSettings.OnNext(Unit.Value);
                }));

            // Set from CaptureMouse's result, so if capture fails, picking does not start and the
            // cursor stays as it is.
            bool isPicking = false;
            EventListener.Listen(lifetime, setup.colorPipette, "Click", new RoutedEventHandler((object a, RoutedEventArgs b) =>
            {
                isPicking = setup.feedImage.CaptureMouse();
                if (isPicking)
                    setup.Cursor = pickCursor;
            }));
            // While the feed image holds capture, moves outside it also arrive here, which is why
            // the point is range-checked before it is sent.
            EventListener.Listen(lifetime, setup.feedImage, "MouseMove", new MouseEventHandler((object s, MouseEventArgs e) =>
                {

                    if (isPicking)
                    {
                        var clickPoint = e.GetPosition(setup.feedImage);
                        if (ElementContains(setup.feedImage, clickPoint))
                        {
                            // Each move inside the image sends a point, so the pick point follows
                            // the pointer rather than waiting for a click.
                            var normalizedPoint = Normalize(setup.feedImage, clickPoint);
                            model.imagePickPoint.OnNext(normalizedPoint);
                        }
                    }
                }));
            // Any mouse button ends picking without sending a point, so the last point reported by
            // MouseMove is the final one.
            EventListener.Listen(lifetime, setup.feedImage, "MouseDown", new MouseButtonEventHandler((object a, MouseButtonEventArgs b) =>
            {
                if (isPicking)
                {
                    setup.feedImage.ReleaseMouseCapture();
                    isPicking = false;
                    setup.Cursor = null;
                }
            }));

            //printPhotoButton
            EventListener.Listen(lifetime, setup.printPhotoButton, "Click", new RoutedEventHandler((object a, RoutedEventArgs b) =>
            {
                // Without a stored preview frame, the click does nothing.
                if (model.lastPreviewFrame.Value != null)
                {
                    SetupScreenController.RenderFrame(model, model.lastPreviewFrame.Value.Value, finalFrame =>
                    {
                        using (var bitmap = VideoFrameToBitmap(finalFrame.Value))
                        {
                            // VideoFrameToBitmap has already copied the pixels into the bitmap's
                            // own memory, so the rendered frame is released before printing.
                            finalFrame.Release();
                            var pd = new System.Windows.Forms.PrintDialog();
                            var printDoc = new PrintDocument();
                            printDoc.DocumentName = "Present and SollaZa Photo";
                            pd.Document = printDoc;

                            // PaperSize dimensions are in hundredths of an inch, so 400 x 600 is a
                            // 4 x 6 inch sheet, printed in landscape.
                            printDoc.BeginPrint += (d, e) =>
                            {
                                // for 4 x 6 on the Canon SELPHY: 
                                var paperSize = printDoc.PrinterSettings.PaperSizes.Cast<PaperSize>().FirstOrDefault(x => x.Width == 400 && x.Height == 600);

                                printDoc.DefaultPageSettings.PaperSize = paperSize;
                                printDoc.DefaultPageSettings.Landscape = true;
                                printDoc.OriginAtMargins = false;
                            };
                            // Swapping X with Y and Width with Height turns the printable area
                            // sideways; an area at (10, 20) of size 380 x 580 gives a rectangle at
                            // (20, 10) of size 580 x 380.
                            printDoc.PrintPage += (printSender, printArgs) =>
                            {
                                // rotate it
                                var printRect = new Rectangle(
                                    (int)printArgs.PageSettings.PrintableArea.Y,
                                    (int)printArgs.PageSettings.PrintableArea.X,
                                    (int)printArgs.PageSettings.PrintableArea.Height,
                                    (int)printArgs.PageSettings.PrintableArea.Width);

                                // ZoomToRect receives the bitmap size and the swapped rectangle,
                                // and its result is where the image is drawn.
                                var destRect = DrawingUtil.ZoomToRect(bitmap.Size, printRect);
                                printArgs.Graphics.DrawImage(bitmap, destRect);
                            };

                            // Printing happens only on OK; a cancel leaves the using block, which
                            // disposes the bitmap.
                            if (pd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                printDoc.Print();
                            }


                        }
                    });
                }
            }));
        }

        /// <summary>
        /// Copies DataLength bytes from the frame straight into Scan0 with no per-row handling. The
        /// picture is therefore only correct when the frame bytes already use this bitmap's layout:
        /// 3 bytes per pixel, with rows padded to a multiple of 4 bytes. For example, a 640-wide
        /// frame has a stride of 1920 bytes.
        /// </summary>
        static Bitmap VideoFrameToBitmap(VideoFrame frame)
        {
            var result = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb);
            var data = result.LockBits(
                new System.Drawing.Rectangle(0, 0, frame.Width, frame.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, result.PixelFormat);
            CopyMemory(data.Scan0, frame.Data, (uint)frame.DataLength);
            result.UnlockBits(data);
            return result;
        }


        /// <summary>
        /// The range is half-open: for a width of 200, X = 199.9 is inside and X = 200 is outside.
        /// </summary>
        bool ElementContains(FrameworkElement element, Point point)
        {
            return (point.X >= 0 && point.Y >= 0 && point.X < element.ActualWidth && point.Y < element.ActualHeight);
        }

        /// <summary>
        /// Maps X to 0 at the left and 1 at the right, and flips Y so that 0 is the bottom. In a
        /// 200 x 100 element, (50, 25) becomes (0.25, 0.75).
        /// </summary>
        Point Normalize(FrameworkElement element, Point point)
        {
            return new Point(point.X / element.ActualWidth, 1.0 - point.Y / element.ActualHeight);
        }
    }
}
