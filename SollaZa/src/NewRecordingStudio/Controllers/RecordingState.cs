/*
 * Holds the state shared by the recording studio's screens and controllers. MemoryCell and
 * ObservableValue fields hold values that controllers read and subscribe to. Subject fields carry
 * one-off events such as start, stop and clicks between views and controllers. Controllers receive
 * a single instance and coordinate by setting and observing these fields.
 */
using SollaZa.Model.Document;
using SollaZa.Rendering2;
using MediaSources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media;
using SollaZa.NewRecordingStudio.MediaCapture;

namespace SollaZa.NewRecordingStudio.Controllers
{
    public class RecordingState
    {
        public MemoryCell<IEnumerable<Tuple<string, string>>> setupAutocueText =
            new MemoryCell<IEnumerable<Tuple<string, string>>>(Enumerable.Empty<Tuple<string, string>>());

        /// <summary>
        /// Starts null; the recording frame handler and the autocue subscriber read Item2, so it
        /// needs a value before the recording screen is built.
        /// </summary>
        public MemoryCell<Tuple<Project, IList<Map>>> projectAndMaps =
            new MemoryCell<Tuple<Project, IList<Map>>>(null);

        /// <summary>
        /// Zero-based slide index, advanced by clicks on the recording screen and clamped to the
        /// map count when frames are composited.
        /// </summary>
        public MemoryCell<int> currentSlide
            = new MemoryCell<int>(0);

        /// <summary>
        /// Changing this cell is what makes RSWindowController rebuild the window's content.
        /// </summary>
        public MemoryCell<RSScreen> activeScreen =
            new MemoryCell<RSScreen>(RSScreen.Setup);

        /// <summary>
        /// Empty until recording is triggered; RecordingScreenController starts writing only after
        /// this time plus the countdown duration.
        /// </summary>
        public MemoryCell<Maybe<DateTime>> timeOfRecordingTransition =
            new MemoryCell<Maybe<DateTime>>(Maybe<DateTime>.Empty);

        /// <summary>
        /// Path that the recorder writes to and that the post-recording screen plays, opens and
        /// uploads.
        /// </summary>
        public MemoryCell<string> recordingFile =
            new MemoryCell<string>("");

        /// <summary>
        /// Autocue speed in words per minute, pushed to the autocue's WordsPerMinute.
        /// </summary>
        public MemoryCell<double> scriptSpeed =
            new MemoryCell<double>(230.0);

        public MemoryCell<RecordingCompositingMode> compositingMode =
            new MemoryCell<RecordingCompositingMode>(
                new RecordingCompositingMode()
                {
                    Type = CompositingMode.ChromaKey
                }
            );

        public MemoryCell<double> chromaTolerance =
            new MemoryCell<double>(0.4);

        public MemoryCell<double> chromaSmoothness =
            new MemoryCell<double>(0.2);

        /// <summary>
        /// The default key colour is pure green.
        /// </summary>
        public MemoryCell<Color> chromaColor =
            new MemoryCell<Color>(Color.FromRgb(0, 255, 0));

        /// <summary>
        /// Empty Maybe values mean nothing is selected; the camera feed opens only when camera,
        /// format and framerate all have values, and the audio feed only when a device is selected.
        /// </summary>
        public MemoryCell<Maybe<int>> selectedCamera =
            new MemoryCell<Maybe<int>>(Maybe<int>.Empty);

        public MemoryCell<Maybe<VideoStreamFormat>> selectedCameraFormat =
            new MemoryCell<Maybe<VideoStreamFormat>>(Maybe<VideoStreamFormat>.Empty);

        public MemoryCell<Maybe<double>> selectedFramerate =
            new MemoryCell<Maybe<double>>(Maybe<double>.Empty);

        public MemoryCell<Maybe<int>> selectedAudioDevice =
            new MemoryCell<Maybe<int>>(Maybe<int>.Empty);

        public MemoryCell<RefCounted<VideoFrame>> lastPreviewFrame =
            new MemoryCell<RefCounted<VideoFrame>>(null);

        /// <summary>
        /// Output frame height in pixels; the width is derived from it by
        /// StateHelpers.GetOutputWidth, and both are read once when the recording screen is built.
        /// </summary>
        public MemoryCell<int> outputHeight =
            new MemoryCell<int>(720);

        /// <summary>
        /// Aspect ratio as width and height parts, 4:3 by default.
        /// </summary>
        public MemoryCell<Tuple<int, int>> outputAspect =
            new MemoryCell<Tuple<int, int>>(new Tuple<int, int>(4, 3));

        public ObservableValue<double> setupAudioVolume =
            new ObservableValue<double>(0.0);

        public ObservableValue<IEnumerable<Tuple<int, string>>> availableCameras =
            new ObservableValue<IEnumerable<Tuple<int, string>>>(Enumerable.Empty<Tuple<int, string>>());

        public ObservableValue<IEnumerable<Tuple<Size, string>>> availableResolutions =
            new ObservableValue<IEnumerable<Tuple<Size, string>>>(Enumerable.Empty<Tuple<Size, string>>());

        public ObservableValue<IEnumerable<double>> availableFramerates =
            new ObservableValue<IEnumerable<double>>(Enumerable.Empty<double>());

        public ObservableValue<IEnumerable<Tuple<int, string>>> availableAudioInputs =
            new ObservableValue<IEnumerable<Tuple<int, string>>>(Enumerable.Empty<Tuple<int, string>>());

        public ObservableValue<Maybe<Size>> cameraResolutionSelection =
            new ObservableValue<Maybe<Size>>(Maybe<Size>.Empty);

        public Subject<Unit> startRecording =
            new Subject<Unit>();

        public Subject<Unit> showVideoSettings =
            new Subject<Unit>();

        public Subject<Point> imagePickPoint =
            new Subject<Point>();

        public ObservableValue<double> recordingAudioVolume =
            new ObservableValue<double>(0.0);

        /// <summary>
        /// Fired on each click on the recording screen; each firing advances currentSlide by one.
        /// </summary>
        public Subject<Unit> recordingScreenClicked =
            new Subject<Unit>();

        /// <summary>
        /// Fired by the stop button; it closes the recorder and switches to the post-recording
        /// screen.
        /// </summary>
        public Subject<Unit> stopRecording =
            new Subject<Unit>();

        public Subject<VideoFrame> setupVideoFrame =
            new Subject<VideoFrame>();

        /// <summary>
        /// Carries each composited frame for preview; the rendering callback releases the frame
        /// after this publish, and RecordingUIController copies it into its own image.
        /// </summary>
        public Subject<VideoFrame> recordingVideoFrame =
            new Subject<VideoFrame>();
    }
}
