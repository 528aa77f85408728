namespace SollaZa.Rendering2
{
    public enum CompositingMode
    {
        ChromaKey,
        SplitScreen,
        PictureInPicture
    }

    public enum SplitScreenMode
    {
        VideoOnLeft,
        VideoOnRight
    }

    public enum PipCorner
    {
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight
    }

    /// <summary>
    /// The compositing settings of one frame: the chroma key colour and limits, and the layout of
    /// camera and slide.
    /// </summary>
    public class CompositingParameters
    {
        public System.Windows.Media.Color KeyColor { get; set; }
        public double ForegroundLimit { get; set; }
        public double BackgroundLimit { get; set; }
        public CompositingMode CompositingMode { get; set; }
        public SplitScreenMode SplitScreenMode { get; set; }
        public PipCorner PipCorner { get; set; }
    }
}
