using System.Collections.Generic;
using Drawing2D;

namespace SollaZa.Rendering2
{
    /// <summary>
    /// Creates each font face once per name, size and weight.
    /// </summary>
    public class FontCache
    {
        IDrawingFactory factory;
        /// <summary>
        /// Entries are never removed, so the cache grows with each new combination. Dictionary is
        /// unsynchronized, so one thread at a time.
        /// </summary>
        Dictionary<string, IFontFace> fonts = new Dictionary<string, IFontFace>();

        public FontCache(IDrawingFactory factory)
        {
            this.factory = factory;
        }

        public IFontFace Get(string fontName, int size, FontWeight weight)
        {
            // Joining all three parts gives each size and weight of a font its own face.
            string key = fontName + "|" + size + "|" + weight;
            IFontFace result;
            if (!fonts.TryGetValue(key, out result))
            {
                result = factory.CreateFontFace(fontName, size, weight);
                fonts.Add(key, result);
            }
            return result;
        }
    }
}
