using System.Drawing;

namespace SollaZa.Model.Document
{
    /// <summary>
    /// A symbol of the library: its pictures (shown in turn when animated), how its text is
    /// drawn, and the point of its rotate handle.
    /// </summary>
    public class Symbol
    {
        private SymbolImage[] images;

        internal Symbol(string name, SymbolImage[] images)
        {
            Name = name;
            this.images = images;
            FrameTime = 250;
            ImageScale = 1.0;
            TextScale = 0.5;
            TextColor = Color.Black;
            TextPosition = SymbolTextPosition.Center;
        }

        /// <summary>
        /// Unique in the library; project files refer to the symbol by it.
        /// </summary>
        public string Name { get; private set; }
        public string Description { get; internal set; }
        public string DefaultText { get; internal set; }

        /// <summary>
        /// The handle's point as a fraction of the image size, or null for a symbol that does not
        /// turn.
        /// </summary>
        public System.Windows.Point? RotateHandle { get; internal set; }

        /// <summary>
        /// Null for a symbol shown with either scale; otherwise the palette shows it only while
        /// the project uses this scale.
        /// </summary>
        public TemperatureScale? TemperatureScale { get; internal set; }

        internal int FrameTime { get; set; }
        internal double ImageScale { get; set; }
        internal double TextScale { get; set; }
        internal Color TextColor { get; set; }
        internal SymbolTextPosition TextPosition { get; set; }
        internal SymbolImage HandleHighlight { get; set; }

        /// <summary>
        /// The picture at the given time when animated, otherwise the first one.
        /// </summary>
        public SymbolFrame GetFrame(bool animate, int milliseconds, string text)
        {
            int index = animate ? (milliseconds / FrameTime) % images.Length : 0;
            return CreateFrame(images[index], text);
        }

        /// <summary>
        /// The picture shown while the rotate handle is hovered, or null when the symbol has none.
        /// </summary>
        public SymbolFrame GetHandleHighlight(string text)
        {
            return HandleHighlight == null ? null : CreateFrame(HandleHighlight, text);
        }

        public SymbolFrame GetPaletteFrame()
        {
            return GetFrame(false, 0, DefaultText);
        }

        private SymbolFrame CreateFrame(SymbolImage image, string text)
        {
            return new SymbolFrame
            {
                Image = image,
                ImageScale = ImageScale,
                Text = text,
                TextScale = TextScale,
                TextColor = TextColor,
                TextPosition = TextPosition
            };
        }
    }
}
