/*
 * Binds the recording screen's view to the shared state. Composited frames are shown in the feed
 * image, and the autocue is rebuilt from the project's maps and follows the current slide and
 * speed. The volume meter tracks the audio level. The stop button and clicks on the screen become
 * stopRecording and recordingScreenClicked events.
 */
using SollaZa.Model.Document;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.NewRecordingStudio.View;
using SollaZa.NewRecordingStudio.VideoRecording;
using SollaZa.Rendering2;
using MediaSources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
namespace SollaZa.NewRecordingStudio.Controllers
{
    public class RecordingUIController
    {
        /// <summary>
        /// Reused for every preview frame; each frame is copied into it because the publisher
        /// releases the frame after publishing.
        /// </summary>
        FrameCache frameCache = new FrameCache();

        public RecordingUIController(CancellationToken lifetime, RecordingState state, RSRecording recording)
        {
            state.recordingVideoFrame.Subscribe(lifetime, frame =>
            {
                if (frame != null)
                {
                    recording.feedImage.Source = frameCache.CopyFrame(frame);
                    recording.feedImage.InvalidateVisual();
                }
            });

            state.projectAndMaps.FromNow.Subscribe(lifetime, x =>
            {
                var autocues = GetAutocueText(x.Item2);

                // Old slides are cleared first, so a new project-and-maps value replaces the
                // autocue content instead of adding to it.
                recording.autocue.ClearSlides();

                foreach (var autocueText in autocues)
                {
                    recording.autocue.AddSlide(autocueText.Item1, autocueText.Item2);
                }

                // Play is queued on the dispatcher at Input priority, so it runs after this
                // handler has finished adding slides.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    recording.autocue.Play(skipIntro: false, firstSlideOnly: false);
                }), System.Windows.Threading.DispatcherPriority.Input);
            });

            state.currentSlide.FromNow.Subscribe(lifetime, x =>
            {
                // Follows the same index that screen clicks advance.
                recording.autocue.SeekToSlide(x);
            });

            state.scriptSpeed.FromNow.Subscribe(lifetime, x =>
            {
                recording.autocue.WordsPerMinute = x;
            });

            state.recordingAudioVolume.CurrentAndFuture.Subscribe(lifetime, x =>
            {
                recording.audioVolume.Value = x;
            });

            BindingListener.Listen<bool>(lifetime, recording.stopButton, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, x =>
            {
                // Only the change to pressed fires stop; the release back to false does nothing.
                if (x)
                {
                    state.stopRecording.OnNext(Unit.Value);
                }
            });

            EventListener.Listen(recording.splitterGrid, "MouseDown", new System.Windows.Input.MouseButtonEventHandler((a,b) =>
            {
                state.recordingScreenClicked.OnNext(Unit.Value);
            }));
        }

        private static IEnumerable<Tuple<string, string>> GetAutocueText(IList<Map> maps)
        {
            // Labels are one-based; e.g. two maps give Slide 1 and Slide 2, each paired with its
            // map's script.
            return maps.Select((item, index) => new Tuple<string, string>("Slide " + (index + 1).ToString(), item.Script));
        }
    }
}
