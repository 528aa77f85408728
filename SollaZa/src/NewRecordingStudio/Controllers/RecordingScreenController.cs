/*
 * Runs the live side of the recording screen. It opens the selected camera and audio device,
 * composites each camera frame with the current slide, and publishes the result for preview. Once
 * the countdown after the recording transition has passed, it also writes video and audio to a
 * recorder. The camera feed is reopened whenever camera, format or framerate changes, and the
 * audio feed whenever the device changes. Clicks advance the slide, and a stop request closes the
 * recorder and moves to the post-recording screen; every subscription and a final cleanup are
 * gathered into one returned disposable.
 */
using SollaZa.Model.Document;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.NewRecordingStudio.VideoRecording;
using SollaZa.Rendering2;
using MediaSources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Threading;

namespace SollaZa.NewRecordingStudio.Controllers
{
    public static class RecordingScreenController
    {
        private static IEnumerable<Tuple<string, string>> GetAutocueText(IList<Map> maps)
        {
            return maps.Select((item, index) => new Tuple<string, string>("Slide " + (index+1).ToString(), item.Script));
        }

        private static bool ShouldRecord(RecordingState recordingState)
        {
            if (!recordingState.timeOfRecordingTransition.GetValue().HasValue)
            {
                return false;
            }

            // Writing begins only once the countdown has elapsed after the transition time; e.g.
            // with a transition at 10:00:00 and a 3 second countdown, input from 10:00:03 on is
            // written. With no transition time, nothing is recorded.
            return (DateTime.UtcNow >= recordingState.timeOfRecordingTransition.GetValue().Value + TimeSpan.FromSeconds(RecordingStudioMain.CountdownDuration));
        }

        public static IDisposable Build(RecordingState recordingState, Capture2 capture)
        {
            // The output path is read once here, so the recorder writes to the file name set
            // before this screen was built.
            var recorder = new Recorder2(RecorderMode.AudioAndVideo, recordingState.recordingFile.GetValue());
            
            var height = recordingState.outputHeight.GetValue();
            // Output size is fixed for the whole session; later changes to the state don't resize
            // frames in this recording.
            var width = StateHelpers.GetOutputWidth(recordingState);

            CompositeDisposable shared = CompositeDisposable.Empty;

            shared += recordingState.recordingScreenClicked.Subscribe(a =>
                {
                    // Each click moves one slide forward; the frame handler clamps the index to
                    // the last slide.
                    recordingState.currentSlide.SetValue(recordingState.currentSlide.GetValue() + 1);
                });

            shared += recordingState.stopRecording.Subscribe(a =>
            {
                if (recorder != null)
                {
                    // Nulling the recorder makes every later video and audio callback skip
                    // appending, and keeps the final cleanup from disposing it a second time.
                    recorder.Dispose();
                    recorder = null;
                }
                // Switching screens makes the window controller cancel this screen's lifetime,
                // which disposes everything gathered in shared.
                recordingState.activeScreen.SetValue(RSScreen.PostRecording);
            });

            IDisposable feedSub = null;

            // MinValue marks that no frame has been recorded yet; the variable is shared across
            // camera re-subscriptions, so timestamps stay relative to the first recorded frame.
            TimeSpan firstFrameTimestamp = TimeSpan.MinValue;

            shared += Observing.Subscribe3(
                recordingState.selectedCamera.FromNow,
                recordingState.selectedCameraFormat.FromNow,
                recordingState.selectedFramerate.FromNow,
                (camera, format, framerate) =>
            {
                if (feedSub != null)
                {
                    // The previous feed is closed before a new one is opened, so this closure
                    // keeps at most one camera stream open.
                    feedSub.Dispose();
                    feedSub = null;
                }

                // If any of the three selections is empty, the feed stays closed until all are
                // set.
                if (camera.HasValue && format.HasValue && framerate.HasValue)
                {
                    feedSub = capture.ObserveVideoStream(
                        camera.Value,
                        format.Value,
                        framerate.Value,
                        RecordingStudioMain.CaptureBufferSize,
                        Dispatcher.CurrentDispatcher,
                        frameInfo =>
                    {
                        RefCounted<VideoFrame> frame = frameInfo.Item1;
                        TimeSpan timestamp = frameInfo.Item2;

                        var maps = recordingState.projectAndMaps.GetValue().Item2;
                        // Clamps so that clicks past the end keep showing the last slide; e.g.
                        // with 3 maps and currentSlide 5, the index is 2.
                        int slide = Math.Min(recordingState.currentSlide.GetValue(), maps.Count - 1);
                        Map map = maps[slide];
                        Project project = recordingState.projectAndMaps.GetValue().Item1;

                        var compParams = CompositingParamsBuilder.GetCompositingParams(recordingState);

                        // Three bytes per pixel, e.g. 1280×720 gives 2,764,800 bytes.
                        int dataSize = width * height * 3;
                        RefCounted<VideoFrame> finalFrame = RefCountExtensions.RefCount(new VideoFrame(width, height, dataSize, false));

                        App.Current.RenderFrame(
                            finalFrame.Value,
                            frame.Value,
                            frame.Value.NeedsVerticalFlip,
                            map,
                            TickCount.AsNonNegative,
                            project,
                            compParams,
                            updateUI: delegate ()
                            {
                                // We are done processing the input frame, so release it here.
                                frame.Release();

                                recordingState.recordingVideoFrame.OnNext(finalFrame.Value);

                                if (ShouldRecord(recordingState) && recorder != null)
                                {
                                    TimeSpan timestampDiff = TimeSpan.Zero;
                                    // The first recorded frame gets a zero offset and later frames
                                    // get their distance from it, e.g. capture timestamps of 12.00
                                    // s and 12.04 s become 0 and 0.04 s.
                                    if (firstFrameTimestamp == TimeSpan.MinValue)
                                    {
                                        firstFrameTimestamp = timestamp;
                                    }
                                    else
                                    {
                                        timestampDiff = timestamp - firstFrameTimestamp;
                                    }

                                    recorder.AppendVideoFrame(finalFrame, timestampDiff);
                                }

                                // Released last, after both the preview and the recorder have been
                                // handed the frame.
                                finalFrame.Release();
                            }
                        );
                    });
                }
            });

            IDisposable audioFeedSub = null;

            shared += recordingState.selectedAudioDevice.FromNow.Subscribe(device =>
            {
                if (audioFeedSub != null)
                {
                    audioFeedSub.Dispose();
                    audioFeedSub = null;
                }

                if (device.HasValue)
                {
                    audioFeedSub = capture.ObserveAudioStream(device.Value, Dispatcher.CurrentDispatcher, buffer =>
                    {
                        // The volume meter is updated from every buffer, including those that
                        // arrive before recording starts.
                        recordingState.recordingAudioVolume.Value = AudioBufferProcessing.MaxSample(buffer.Value);

                        if (ShouldRecord(recordingState) && recorder != null)
                        {
                            recorder.AppendAudioSample(buffer);
                        }

                        // The buffer is released whether or not it was recorded.
                        buffer.Release();
                    });
                }
            });

            // Closes whatever feeds and recorder are still open when the caller disposes shared.
            shared += new AnonymousDisposable(() =>
            {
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

                if (recorder != null)
                {
                    recorder.Dispose();
                    recorder = null;
                }
            });

            return shared;
        }
    }
}
