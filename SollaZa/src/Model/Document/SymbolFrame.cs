using System.Drawing;

namespace SollaZa.Model.Document
{
    /// <summary>
    /// One picture of a symbol as it is drawn: a fresh object each time, so callers may add to
    /// its Angle. ImageScale and TextScale are in units of the map's symbol height.
    /// </summary>
    public class SymbolFrame
    {
        public double Angle { get; set; }
        public SymbolImage Image { get; set; }
        public double ImageScale { get; set; }
        public string Text { get; set; }
        public double TextScale { get; set; }
        public Color TextColor { get; set; }
        public SymbolTextPosition TextPosition { get; set; }
    }

    /// <summary>
    /// A symbol picture, shared by the frames that show it.
    /// </summary>
    public class SymbolImage
    {
        public Bitmap GDIBitmap { get; private set; }

        public SymbolImage(Bitmap bitmap)
        {
            GDIBitmap = bitmap;
        }
    }
}
