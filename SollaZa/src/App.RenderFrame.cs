using System;
using SollaZa.Model.Document;
using SollaZa.NewRecordingStudio.MediaCapture;
using SollaZa.Rendering2;

namespace SollaZa
{
    public partial class App
    {
        /// <summary>
        /// Made on the first frame, so the drawing device is only opened once the studio renders.
        /// </summary>
        VideoFrameRenderer frameRenderer;

        /// <summary>
        /// Composites the camera frame with the slide into target, then calls updateUI; both run
        /// on the calling (dispatcher) thread, so the frames may be released inside updateUI.
        /// </summary>
        public void RenderFrame(VideoFrame target, VideoFrame source, bool flipSource, Map map, int milliseconds,
            Project project, CompositingParameters compParams, Action updateUI)
        {
            if (frameRenderer == null)
            {
                frameRenderer = new VideoFrameRenderer(new D3DRenderer.D3DDrawingFactory());
            }

            frameRenderer.Render(new VideoFrameDesc
            {
                outputWidth = target.Width,
                outputHeight = target.Height,
                result = target.Data,
                inputWidth = source.Width,
                inputHeight = source.Height,
                sourceFrame = source.Data,
                flipInput = flipSource,
                compositingParams = compParams,
                map = map,
                milliseconds = milliseconds,
                project = project
            });

            updateUI();
        }
    }
}
