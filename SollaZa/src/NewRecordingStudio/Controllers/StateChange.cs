using System.Reactive.Linq;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.Rendering2;
using MediaSources;


namespace SollaZa.NewRecordingStudio.Controllers
{
    public static class StateChange
    {
        /// <summary>
        /// Ownership handover: the previous frame's reference is released and the new frame gets
        /// its own AddRef, so the state always holds exactly one reference. A null frame clears the
        /// state.
        /// </summary>
        public static void SetPreviewFrame(RecordingState state, RefCounted<VideoFrame> frame)
        {
            // The new frame is referenced first, so setting the frame already held does not free
            // it before its AddRef.
            frame?.AddRef();

            if (state.lastPreviewFrame.GetValue() != null)
            {
                state.lastPreviewFrame.GetValue().Release();
            }
                
            state.lastPreviewFrame.SetValue(frame);
        }
    }
}
