/*
 * Drives the recording studio's setup screen by wiring reactive subscriptions between a
 * RecordingState and a Capture2. They keep the selected camera, format, framerate and audio device
 * valid against what the capture reports, and they fill the lists offered for choosing them. They
 * also open live video and audio preview streams. Video frames pass through RenderFrame, and the
 * composited result is pushed to setupVideoFrame. Build returns one composite disposable:
 * disposing it ends every subscription, closes any open stream and clears the preview frame.
 */
using System;
using System.Linq;
using System.Windows;
using SollaZa.NewRecordingStudio.MediaCapture;
using System.Diagnostics;
using SollaZa.Rendering2;
using System.Windows.Threading;
using System.Windows.Media;
using MediaSources;
using System.Reactive.Linq;
using SollaZa.Model.Document;
using SollaZa.Model;
using System.Windows.Media.Media3D;


namespace SollaZa.NewRecordingStudio.Controllers
{
    public static class SetupScreenController
    {
        public static IDisposable Build(
            RecordingState recordingState,
            IntPtr rsWindowHandle,
            Capture2 capture)
        {
            // Starts empty; each += below adds one subscription or cleanup, so disposing the
            // returned value tears down all of them.
            var result = CompositeDisposable.Empty;


            result += Observing.Subscribe2(
                recordingState.selectedCamera.FromNow, capture.VideoCaptureDevices,
                (selection, devices) =>
                {
                    // If the device list is empty the selection is left alone. Otherwise a missing
                    // or vanished camera falls back to the first device reported.
                    if (devices.Any() && (!selection.HasValue || !devices.Any(x => x.Id == selection.Value)))
                    {
                        recordingState.selectedCamera.SetValue(devices.First().Id.ToMaybe());
                    }
                }
            );
            result += Observing.Subscribe2(
                recordingState.selectedFramerate.FromNow, recordingState.availableFramerates.CurrentAndFuture,
                (selection, rates) =>
                {
                    if (rates.Any() && (!selection.HasValue || !rates.Any(x => x.Equals(selection.Value))))
                    {
                        // availableFramerates is built in ascending order further down, so Last
                        // picks the highest rate; a range of 5 to 30 falls back to 30.
                        recordingState.selectedFramerate.SetValue(rates.Last().ToMaybe());
                    }
                }
            );
            var formats = recordingState.selectedCamera.FromNow.Select(
                x => VideoFormats.AvailableFormats(x, capture));
            result += Observing.Subscribe2(
                recordingState.selectedCameraFormat.FromNow, formats,
                (selection, formatList) =>
                {
                    if (formatList.Any() &&
                        (!selection.HasValue
                        || !formatList.Any(x => x.Equals(selection.Value))))
                    {
                        // GetBestFormat is used only when nothing valid is selected, so a
                        // still-listed format chosen by the user survives a list refresh.
                        recordingState.selectedCameraFormat.SetValue(
                        VideoFormats.GetBestFormat(formatList).ToMaybe());
                    }
                }
            );
            // The first format whose size matches the chosen resolution wins. If none matches, the
            // selected format is left unchanged.
            result += Observing.Subscribe2(
                recordingState.cameraResolutionSelection.CurrentAndFuture, formats,
                (selection, formatList) =>
                {
                    if (selection.HasValue && formatList.Any(
                                    x => VideoFormats.FormatMatchesSize(x, selection.Value)))
                    {
                        var format = formatList.First(
                            x => VideoFormats.FormatMatchesSize(x, selection.Value));
                        recordingState.selectedCameraFormat.SetValue(format.ToMaybe());
                    }
                }
            );

            result += recordingState.showVideoSettings.Subscribe(_ =>
            {
                // The properties dialog opens only while a camera is selected, and it is parented
                // to the studio window handle.
                if (recordingState.selectedCamera.GetValue().HasValue)
                {
                    var cameraId = recordingState.selectedCamera.GetValue().Value;
                    capture.ShowVideoProperties(cameraId, rsWindowHandle);
                }
            });



            result += (recordingState.startRecording.Subscribe(_ =>
            {
                var filename = FileHelpers.PickOutputLocation();
                // A null filename means no location was picked, and the state stays on the setup
                // screen untouched.
                if (filename != null)
                {
                    // These values are set before activeScreen switches, so code reacting to the
                    // switch already sees the file, the start time and slide 0.
                    recordingState.recordingFile.SetValue(filename);
                    recordingState.timeOfRecordingTransition.SetValue(DateTime.UtcNow.ToMaybe());
                    recordingState.currentSlide.SetValue(0);
                    recordingState.activeScreen.SetValue(RSScreen.Recording);
                }
            }));


            
            result += (recordingState.imagePickPoint.Subscribe((Point point) =>
            {
                if (recordingState.lastPreviewFrame.GetValue() != null)
                {
                    // The point is scaled into imRect. If imRect were (160, 0, 960, 720), the
                    // point (0.5, 0.25) gives pickX 640 and pickY 180.
                    var vf = recordingState.lastPreviewFrame.GetValue().Value;
                    var docSz = new System.Drawing.Size(recordingState.outputAspect.Value.Item1, recordingState.outputAspect.Value.Item2);
                    var imRect = DrawingUtil.ZoomToRect(docSz, new System.Drawing.Rectangle(0, 0, vf.Width, vf.Height));


                    int pickX = (int)(point.X * imRect.Width + imRect.X);
                    int pickY = (int)(point.Y * imRect.Height + imRect.Y);

                    // Converts the top-down pick row into a buffer row counted from the bottom; in
                    // the example, 720 - 1 - 180 gives 539.
                    pickY = vf.Height - 1 - pickY;

                    // Clamping after the flip keeps the sample inside imRect even for points at or
                    // beyond its edges, such as a normalized 1.0.
                    pickX = Math.Max(imRect.X, Math.Min(imRect.Right - 1, pickX));
                    pickY = Math.Max(imRect.Y, Math.Min(imRect.Bottom - 1, pickY));

                    var col = VideoBufferHelpers.GetPixel(vf, pickX, pickY);
                    recordingState.chromaColor.SetValue(col);
                }
            }));




            result += Observing.Subscribe2(
                recordingState.selectedAudioDevice.FromNow, capture.AudioCaptureDevices,
                (selection, devices) =>
                {
                    // Uses the same fallback rule as the camera selection, applied to the audio
                    // inputs.
                    if (devices.Any() && (!selection.HasValue || !devices.Any(y => y.Id == selection.Value)))
                        recordingState.selectedAudioDevice.SetValue(devices.First().Id.ToMaybe());
                }
            );

            result += capture.VideoCaptureDevices.Subscribe(x =>
            {
                recordingState.availableCameras.Value = x.Select(y => new Tuple<int, string>(y.Id, y.Name));
            });
            result += capture.AudioCaptureDevices.Subscribe(x =>
            {
                recordingState.availableAudioInputs.Value = x.Select(y => new Tuple<int, string>(y.Id, y.Name));
            });
            result += formats.Subscribe(formatList =>
            {
                // Each format becomes a size paired with a label; 1920 by 1080 is shown as "1920 x
                // 1080".
                recordingState.availableResolutions.Value = formatList.Select(x =>
                {
                    var size = new System.Windows.Size(x.Width, x.Height);
                    var sizeString = x.Width.ToString() + " x " + x.Height.ToString();
                    return new Tuple<System.Windows.Size, string>(size, sizeString);
                });

            });

            // The result is empty while no format is selected, and otherwise holds the format's
            // minimum and maximum frame rate.
            var supportedFramerateRange = recordingState.selectedCameraFormat.FromNow.Select(x =>
                x.IfNotEmpty(y => System.Tuple.Create(y.MinFrameRate, y.MaxFrameRate))
            );
            result += supportedFramerateRange.Subscribe(range =>
            {
                if (!range.HasValue)
                {
                    recordingState.availableFramerates.Value = Enumerable.Empty<double>();
                }
                else
                {
                    // The casts truncate the bounds, so a range of 7.5 to 30 yields the whole
                    // numbers 7 to 30, which is 24 entries.
                    int minValue = (int)range.Value.Item1;
                    int maxValue = (int)range.Value.Item2;

                    recordingState.availableFramerates.Value = Enumerable
                        .Range(minValue, maxValue - minValue + 1)
                        .Select(x => (double)x)
                        .ToList();
                    // The selection is raised to the maximum only when it lies below both the
                    // maximum and 30. With a maximum of 60, a selection of 25 becomes 60, while 30
                    // is kept.
                    if (recordingState.selectedFramerate.Value.HasValue && recordingState.selectedFramerate.Value.Value < maxValue && recordingState.selectedFramerate.Value.Value < 30)
                    {
                        recordingState.selectedFramerate.Value = ((double)maxValue).ToMaybe();
                    }
                }
                
            });
            

            // These locals are shared between the change handler and the queued rebuild, so the
            // rebuild always reads the latest selections.
            var feedNeedsUpdate = false;
            Maybe<int> camera = null;
            Maybe<double> framerate = null;
            Maybe<VideoStreamFormat> format = null;
            IDisposable feedSub = null;
            result += Observing.Subscribe3(
                recordingState.selectedCamera.FromNow,
                recordingState.selectedCameraFormat.FromNow,
                recordingState.selectedFramerate.FromNow, (cameraSrc, formatSrc,
                    framerateSrc) =>
                    {
                        // Every change records its values and queues a rebuild. Only the first
                        // queued run sees the flag set, so a burst of changes reopens the stream
                        // once.
                        feedNeedsUpdate = true;
                        camera = cameraSrc;
                        format = formatSrc;
                        framerate = framerateSrc;
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                            {
                                if (feedNeedsUpdate)
                                {
                                    feedNeedsUpdate = false;

                                    Trace.WriteLine("Updating capture");
                                    // The old stream is closed before a new one is opened, so at
                                    // most one video feed is active.
                                    if (feedSub != null)
                                    {
                                        feedSub.Dispose();
                                        feedSub = null;
                                    }
                                    // A stream is opened only when camera, format and framerate
                                    // are all selected; otherwise the preview stays closed.
                                    if (camera.HasValue && format.HasValue && framerate.HasValue)
                                    {
                                        feedSub = capture.ObserveVideoStream(
                                            camera.Value, format.Value, framerate.Value,
                                            RecordingStudioMain.CaptureBufferSize, Dispatcher.CurrentDispatcher,
                                            frameInfo =>
                                            {
                                                // The raw frame is kept as the preview frame, which
                                                // the colour pick above samples.
                                                StateChange.SetPreviewFrame(
                                                    recordingState, frameInfo.Item1);

                                                RenderFrame(recordingState, frameInfo.Item1.Value,
                                                finalFrame =>
                                                {
                                                        // The source frame is released only after
                                                        // compositing finishes, and the rendered frame is
                                                        // released after subscribers of setupVideoFrame have
                                                        // received it.
                                                        frameInfo.Item1.Release();
                                                        recordingState.setupVideoFrame.OnNext(
                                                            finalFrame.Value);
                                                        finalFrame.Release();
                                                });
                                            });
                                    }
                                }
                            }
                        ), DispatcherPriority.Input);
                    });
            IDisposable audioFeedSub = null;
            result += recordingState.selectedAudioDevice.FromNow.Subscribe(device =>
            {
                // Switching devices closes the previous audio stream first. A selection with no
                // value leaves no stream open.
                if (audioFeedSub != null)
                {
                    audioFeedSub.Dispose();
                    audioFeedSub = null;
                }
                if (device.HasValue)
                {
                    audioFeedSub = capture.ObserveAudioStream(device.Value, 
                        Dispatcher.CurrentDispatcher, buffer =>
                    {
                        // The meter shows the largest sample in each buffer, and the buffer is
                        // released once it has been read.
                        double audioLevel = AudioBufferProcessing.MaxSample(buffer.Value);
                        recordingState.setupAudioVolume.Value = audioLevel;

                        buffer.Release();
                    });
                }
            });

            result += new AnonymousDisposable(() =>
            {
                // A feed rebuild still queued on the dispatcher finds the flag cleared and opens
                // no new stream.
                feedNeedsUpdate = false;
                if (feedSub != null)
                {
                    feedSub.Dispose();
                    feedSub = null;
                }
                if (audioFeedSub != null)
                {
                    audioFeedSub.Dispose();
                    audioFeedSub = null;
                }
                // Clearing the preview frame makes later colour picks find no frame and do
                // nothing.
                StateChange.SetPreviewFrame(recordingState, null);
            });
            return result;

        }

        /// <summary>
        /// Composites one camera frame into a new frame at the output size, using the project and
        /// its first map. The callback receives that frame once App.Current.RenderFrame completes,
        /// and from then on the callback is responsible for releasing it.
        /// </summary>
        public static void RenderFrame(RecordingState recordingState,
            VideoFrame frame, Action<RefCounted<VideoFrame>> callback)
        {
            var height = recordingState.outputHeight.GetValue();
            int width = StateHelpers.GetOutputWidth(recordingState);
            
            var map =
                recordingState.projectAndMaps.GetValue().Item2[0];
            var project = recordingState.projectAndMaps.GetValue().Item1;

            
            var compParams =  CompositingParamsBuilder.GetCompositingParams(recordingState);

            // Three bytes per pixel are allocated, so a 1280 by 720 output needs 2,764,800 bytes.
            int renderBufferSize = width * height * 3;
            
            var finalFrame = new VideoFrame(width, height, renderBufferSize, false).RefCount();

            App.Current.RenderFrame(finalFrame.Value, frame, frame.NeedsVerticalFlip, map, 
                TickCount.AsNonNegative, project, compParams, () =>
                {
                    callback(finalFrame);
                });
        }
    }
}
