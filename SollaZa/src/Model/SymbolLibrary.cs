using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SollaZa.Model.Document;

namespace SollaZa.Model
{
    /// <summary>
    /// The symbols of the palette, by category, read from Symbols.xml in the program's Symbols
    /// folder, whose pictures are PNG files beside it. Temperature symbols exist once per scale;
    /// a category lists those of the scale of Project.
    /// </summary>
    public class SymbolLibrary
    {
        public const string FileName = "Symbols.xml";

        private Dictionary<string, SymbolCategory> categories = new Dictionary<string, SymbolCategory>();
        private Dictionary<string, Symbol> symbols = new Dictionary<string, Symbol>();

        public SymbolLibrary()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Symbols"))
        {
        }

        /// <summary>
        /// Reads folder\Symbols.xml: Category elements (Name) holding Symbol elements with
        /// Name, Description, Images (file names separated by spaces, shown in turn every
        /// FrameTime milliseconds), ImageScale, Text (the default text), TextScale, TextColor
        /// (#RRGGBB), TextPosition, RotateHandle ("x,y", fractions of the image size), Highlight
        /// (picture shown while the handle is hovered) and Scale (Celsius or Fahrenheit).
        /// </summary>
        public SymbolLibrary(string folder)
        {
            Dictionary<string, SymbolImage> images = new Dictionary<string, SymbolImage>();
            Func<string, SymbolImage> image = file =>
            {
                SymbolImage result;
                if (!images.TryGetValue(file, out result))
                {
                    result = new SymbolImage(LoadPicture(Path.Combine(folder, file)));
                    images.Add(file, result);
                }
                return result;
            };

            XDocument document = XDocument.Load(Path.Combine(folder, FileName));
            foreach (XElement categoryElement in document.Root.Elements("Category"))
            {
                List<Symbol> categorySymbols = new List<Symbol>();
                foreach (XElement element in categoryElement.Elements("Symbol"))
                {
                    string[] files = ((string)element.Attribute("Images")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    Symbol symbol = new Symbol((string)element.Attribute("Name"), files.Select(image).ToArray());
                    symbol.Description = (string)element.Attribute("Description");
                    symbol.DefaultText = (string)element.Attribute("Text");
                    symbol.FrameTime = (int?)element.Attribute("FrameTime") ?? symbol.FrameTime;
                    symbol.ImageScale = (double?)element.Attribute("ImageScale") ?? symbol.ImageScale;
                    symbol.TextScale = (double?)element.Attribute("TextScale") ?? symbol.TextScale;
                    if (element.Attribute("TextColor") != null)
                    {
                        symbol.TextColor = ColorTranslator.FromHtml((string)element.Attribute("TextColor"));
                    }
                    if (element.Attribute("TextPosition") != null)
                    {
                        symbol.TextPosition = (SymbolTextPosition)Enum.Parse(typeof(SymbolTextPosition), (string)element.Attribute("TextPosition"));
                    }
                    if (element.Attribute("RotateHandle") != null)
                    {
                        string[] point = ((string)element.Attribute("RotateHandle")).Split(',');
                        symbol.RotateHandle = new System.Windows.Point(double.Parse(point[0], CultureInfo.InvariantCulture), double.Parse(point[1], CultureInfo.InvariantCulture));
                    }
                    if (element.Attribute("Highlight") != null)
                    {
                        symbol.HandleHighlight = image((string)element.Attribute("Highlight"));
                    }
                    if (element.Attribute("Scale") != null)
                    {
                        symbol.TemperatureScale = (TemperatureScale)Enum.Parse(typeof(TemperatureScale), (string)element.Attribute("Scale"));
                    }
                    symbols.Add(symbol.Name, symbol);
                    categorySymbols.Add(symbol);
                }
                categories.Add((string)categoryElement.Attribute("Name"), new SymbolCategory(this, categorySymbols));
            }
        }

        public IDictionary<string, SymbolCategory> Categories
        {
            get { return categories; }
        }

        /// <summary>
        /// The project whose temperature scale picks the temperature symbols; with none, Celsius.
        /// </summary>
        public Project Project { get; set; }

        internal TemperatureScale TemperatureScale
        {
            get { return Project == null ? TemperatureScale.Celsius : Project.TemperatureScale; }
        }

        /// <summary>
        /// The symbol of this name, whatever its scale, or null.
        /// </summary>
        public Symbol Find(string name)
        {
            Symbol symbol;
            return symbols.TryGetValue(name, out symbol) ? symbol : null;
        }

        // Read through a copy, so the file is not held open.
        private static Bitmap LoadPicture(string path)
        {
            using (Stream stream = File.OpenRead(path))
            using (Bitmap picture = new Bitmap(stream))
            {
                return DrawingUtil.To32bpp(picture);
            }
        }
    }

    public class SymbolCategory
    {
        private SymbolLibrary library;
        private List<Symbol> symbols;

        internal SymbolCategory(SymbolLibrary library, List<Symbol> symbols)
        {
            this.library = library;
            this.symbols = symbols;
        }

        /// <summary>
        /// The category's symbols for the library's current temperature scale.
        /// </summary>
        public IEnumerable<Symbol> Symbols
        {
            get
            {
                TemperatureScale scale = library.TemperatureScale;
                return symbols.Where(symbol => symbol.TemperatureScale == null || symbol.TemperatureScale == scale).ToList();
            }
        }
    }
}
