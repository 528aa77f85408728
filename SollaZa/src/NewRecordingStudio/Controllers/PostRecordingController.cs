/*
 * Sets up the screen shown after a recording ends. It pre-fills the upload title and description,
 * enables upload only while the title is non-empty, and routes the done, open-folder, play and
 * upload buttons to their actions. Every listener, and the upload itself, receives the screen's
 * lifetime token.
 */
using SollaZa.NewRecordingStudio.View;
using SollaZa.Uploading;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SollaZa.NewRecordingStudio.Controllers
{
    public static class PostRecordingController
    {
        public static void Build(CancellationToken lifetime, PostRecordingScreen view, RecordingState state)
        {
            // The default title is the recording's file name without folder or extension, e.g. a
            // file talk.mp4 gives talk.
            view.youtubeTitle.Text = System.IO.Path.GetFileNameWithoutExtension(state.recordingFile.GetValue());
            view.youtubeDescription.Text = "\n\nRecorded with Present and SollaZa by Lorsarix Software." +
                ": info@vendor.example";

            BindingListener.Listen<string>(lifetime, view.youtubeTitle, TextBox.TextProperty, s =>
            {
                // Runs on each title change; clearing the title disables upload until text is
                // entered again.
                view.youtubeUpload.IsEnabled = !string.IsNullOrEmpty(s);
            });

            EventListener.Listen(lifetime, view.done, "Click", new RoutedEventHandler(delegate
            {
                // Going back to setup makes RSWindowController cancel this screen's lifetime and
                // build a fresh setup screen.
                state.activeScreen.SetValue(RSScreen.Setup);
            }));

            EventListener.Listen(lifetime, view.openFolder, "Click", new RoutedEventHandler(delegate
            {
                FileHelpers.ShowFileInExplorer(state.recordingFile.GetValue());
            }));

            EventListener.Listen(lifetime, view.play, "Click", new RoutedEventHandler(delegate
            {
                try
                {
                    // Opens the file with its default handler; any exception from the launch is
                    // caught and ignored.
                    System.Diagnostics.Process.Start(state.recordingFile.GetValue());
                }
                catch
                {
                }
            }));

            EventListener.Listen(lifetime, view.youtubeUpload, "Click", new RoutedEventHandler(delegate
            {
                // File, title and description are read at click time, so later edits don't affect
                // an upload already started.
                string file = state.recordingFile.GetValue();
                string title = view.youtubeTitle.Text;
                string description = view.youtubeDescription.Text;

                // Captured by the progress callback so that the panel swap below happens only on
                // the first progress report.
                bool first = true;

                try
                {
                    // Failures reported through the returned task are shown by the OnlyOnFaulted
                    // continuation, scheduled on the click's synchronization context so MessageBox
                    // runs on the UI thread; an ApplicationException thrown before a task exists
                    // is caught below.
                    ICPWinYoutubeUpload.Upload(file, title, description, "", lifetime, new Action<float>(progress =>
                    {
                        if (first)
                        {
                            first = false;
                            view.youtubeConfig.Visibility = Visibility.Collapsed;
                            view.youtubeProgress.Visibility = Visibility.Visible;
                            view.youtubeProgressText.Text = "Uploading...";
                        }

                        // Progress is treated as a fraction, with 1.0 meaning finished.
                        view.youtubeProgressBar.Value = progress;

                        if (progress >= 1.0f)
                        {
                            view.youtubeProgressText.Text = "Upload complete.";
                        }
                    })).ContinueWith(t => MessageBox.Show(t.Exception.GetBaseException().Message), CancellationToken.None,
                        TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch (ApplicationException e) { MessageBox.Show(e.Message); }
            }));
        }
    }
}
