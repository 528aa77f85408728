using SollaZa.Rendering2;

namespace SollaZa.NewRecordingStudio.Controllers
{
    /// <summary>
    /// The chosen compositing mode with its split side and picture-in-picture corner. Equal by
    /// value, so MemoryCell passes on only real changes.
    /// </summary>
    public class RecordingCompositingMode
    {
        public CompositingMode Type { get; set; }
        public SplitScreenMode SplitScreenMode { get; set; }
        public PipCorner PipCorner { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RecordingCompositingMode;
            return other != null
                && Type == other.Type
                && SplitScreenMode == other.SplitScreenMode
                && PipCorner == other.PipCorner;
        }

        public override int GetHashCode()
        {
            return ((int)Type * 31 + (int)SplitScreenMode) * 31 + (int)PipCorner;
        }
    }
}
