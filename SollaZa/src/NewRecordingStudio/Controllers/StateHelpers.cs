/*
 * Derives the output width from the model's output height and aspect ratio.
 */
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.NewRecordingStudio.View;
using LorsaRix;
using MediaSources;
using SollaZa.Rendering2;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace SollaZa.NewRecordingStudio.Controllers
{
    public static class StateHelpers
    {
        /// <summary>
        /// Multiplies before dividing in integers: 720 at (16, 9) gives 1280, and 480 gives 853,
        /// truncated.
        /// </summary>
        public static int GetOutputWidth(RecordingState state)
        {
            var aspect = state.outputAspect.GetValue();
            return state.outputHeight.GetValue() * aspect.Item1 / aspect.Item2;
        }
    }
}
