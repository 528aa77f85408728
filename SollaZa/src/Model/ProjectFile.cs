using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;
using SollaZa.Model.Document;

namespace SollaZa.Model
{
    /// <summary>
    /// Reads and writes project files (.ksicp): a zip holding Project.xml and, as PNG pictures,
    /// the user's backdrops and the watermark. Library backdrops and symbols are stored by name,
    /// following ProjectFormat.
    /// </summary>
    public static class ProjectFile
    {
        private const string ContentEntry = "Project.xml";
        private const string WatermarkEntry = "Watermark.png";

        /// <summary>
        /// Example: id 2 gives "Backdrops/2.png". The id matches the Backdrop element's Id
        /// attribute.
        /// </summary>
        private static string BackdropEntry(int id)
        {
            return "Backdrops/" + id + ".png";
        }

        public static void Save(Project project, string path, MapLibrary mapLibrary)
        {
            // Every backdrop not in the library is written once; maps and UserBackdrops refer
            // to it by its index here.
            List<MapBackdrop> userBackdrops = new List<MapBackdrop>();
            // Ids are given in order of first use from 0: first the backdrops in UserBackdrops,
            // then new ones met on maps. A backdrop used by several maps gets one id.
            Func<MapBackdrop, int> userBackdropId = backdrop =>
            {
                if (!userBackdrops.Contains(backdrop))
                {
                    userBackdrops.Add(backdrop);
                }
                return userBackdrops.IndexOf(backdrop);
            };

            // Optional leaves out null strings, and Load reads a missing attribute back as null.
            XElement root = new XElement("Project",
                new XAttribute("Version", ProjectFormat.VersionId),
                new XAttribute("ShowNewsTicker", project.ShowNewsTicker),
                Optional("NewsTickerText", project.NewsTickerText),
                new XAttribute("ShowWatermark", project.ShowWatermark),
                new XAttribute("WatermarkLocation", ProjectFormat.SerialiseLocation(project.WatermarkLocation)),
                new XAttribute("ShowTimestamp", project.ShowTimestamp),
                Optional("Timestamp", project.Timestamp),
                new XAttribute("TemperatureScale", project.TemperatureScale.ToString()));

            foreach (MapBackdrop backdrop in project.UserBackdrops)
            {
                root.Add(new XElement("UserBackdrop", new XAttribute("Backdrop", userBackdropId(backdrop))));
            }

            foreach (Map map in project.Maps)
            {
                XElement mapElement = new XElement("Map", new XAttribute("SymbolScale", map.SymbolScale));
                MapBackdrop backdrop = map.MapBackdrop;
                // Blank is tested first because the blank backdrop is also in Backdrops. Otherwise
                // it would be saved as StandardMap "White".
                if (backdrop == mapLibrary.BlankBackdrop)
                {
                    mapElement.Add(new XAttribute("Type", ProjectFormat.BlankMap));
                }
                else if (mapLibrary.Backdrops.Values.Contains(backdrop))
                {
                    mapElement.Add(new XAttribute("Type", ProjectFormat.StandardMap), new XAttribute("Backdrop", mapLibrary.BackdropName(backdrop)));
                }
                else
                {
                    mapElement.Add(new XAttribute("Type", ProjectFormat.UserMap), new XAttribute("Backdrop", userBackdropId(backdrop)));
                }
                // A null script is saved as empty text.
                mapElement.Add(new XElement("Script", map.Script ?? ""));

                foreach (SymbolInstance instance in map.SymbolInstances)
                {
                    // Every instance is written as StandardSymbol; Load rejects any other type.
                    mapElement.Add(new XElement("Symbol",
                        new XAttribute("Type", ProjectFormat.StandardSymbol),
                        new XAttribute("Name", instance.Symbol.Name),
                        new XAttribute("X", instance.Position.X),
                        new XAttribute("Y", instance.Position.Y),
                        new XAttribute("Angle", instance.Angle),
                        Optional("Text", instance.Text)));
                }
                root.Add(mapElement);
            }

            // Added only after the maps, because ids are complete only once every map has been
            // walked. AddFirst still puts these elements ahead of the maps.
            root.AddFirst(userBackdrops.Select((backdrop, id) => new XElement("Backdrop",
                new XAttribute("Id", id),
                Optional("Name", backdrop.Name),
                Optional("Category", backdrop.Category),
                new XAttribute("X", backdrop.CriticalRegion.X),
                new XAttribute("Y", backdrop.CriticalRegion.Y),
                new XAttribute("Width", backdrop.CriticalRegion.Width),
                new XAttribute("Height", backdrop.CriticalRegion.Height))));

            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry(ContentEntry, XmlBytes(new XDocument(root)));
                for (int id = 0; id < userBackdrops.Count; id++)
                {
                    zip.AddEntry(BackdropEntry(id), PngBytes(userBackdrops[id].GDISource));
                }
                // Without a watermark no entry is written, and Load leaves the watermark unset.
                if (project.WatermarkGDISource != null)
                {
                    zip.AddEntry(WatermarkEntry, PngBytes(project.WatermarkGDISource));
                }

                // The zip is fully built in memory first, so a failure before this point leaves an
                // existing file as it was. FileMode.Create then replaces it.
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    zip.Save(stream);
                }
            }
        }

        /// <summary>
        /// Throws FormatException for a file that is not a project file of this version, and the
        /// usual IO exceptions when the file cannot be read.
        /// </summary>
        public static Project Load(string path, MapLibrary mapLibrary, SymbolLibrary symbolLibrary)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                try
                {
                    using (ZipFile zip = ZipFile.Read(stream))
                    {
                        return Read(zip, mapLibrary, symbolLibrary);
                    }
                }
                catch (ZipException e)
                {
                    throw new FormatException("Not a project file: " + path, e);
                }
                catch (XmlException e)
                {
                    throw new FormatException("Not a project file: " + path, e);
                }
                catch (Exception e) when (e is OverflowException || e is ArgumentException)
                {
                    throw new FormatException("The project file holds a value out of range: " + path, e);
                }
            }
        }

        private static Project Read(ZipFile zip, MapLibrary mapLibrary, SymbolLibrary symbolLibrary)
        {
            // PreserveWhitespace keeps spaces and line breaks inside texts such as Script as
            // written.
            XElement root = XDocument.Load(Entry(zip, ContentEntry), LoadOptions.PreserveWhitespace).Root;
            // The version is checked before anything else is read. A file of any other version
            // fails here.
            if (root.Name != "Project" || (long)Required(root, "Version") != ProjectFormat.VersionId)
            {
                throw new FormatException("The project file is of another version.");
            }

            Project project = new Project();
            project.ShowNewsTicker = (bool)Required(root, "ShowNewsTicker");
            project.NewsTickerText = (string)root.Attribute("NewsTickerText");
            project.ShowWatermark = (bool)Required(root, "ShowWatermark");
            project.WatermarkLocation = ProjectFormat.DeserialiseLocation((int)Required(root, "WatermarkLocation"));
            project.ShowTimestamp = (bool)Required(root, "ShowTimestamp");
            project.Timestamp = (string)root.Attribute("Timestamp");
            TemperatureScale scale;
            // TryParse also accepts digits, so "5" parses to an undefined value. IsDefined rejects
            // it.
            if (!Enum.TryParse((string)Required(root, "TemperatureScale"), out scale) || !Enum.IsDefined(typeof(TemperatureScale), scale))
            {
                throw new FormatException("Unknown temperature scale.");
            }
            project.TemperatureScale = scale;
            if (zip.ContainsEntry(WatermarkEntry))
            {
                project.WatermarkGDISource = ReadPicture(zip, WatermarkEntry);
            }

            Dictionary<int, MapBackdrop> userBackdrops = new Dictionary<int, MapBackdrop>();
            foreach (XElement element in root.Elements("Backdrop"))
            {
                int id = (int)Required(element, "Id");
                System.Windows.Rect criticalRegion = new System.Windows.Rect((double)Required(element, "X"), (double)Required(element, "Y"),
                    (double)Required(element, "Width"), (double)Required(element, "Height"));
                // The picture is found by the element's Id. A Backdrop element without its PNG
                // entry fails in Entry with FormatException.
                MapBackdrop backdrop = new MapBackdrop(ReadPicture(zip, BackdropEntry(id)), criticalRegion, (string)element.Attribute("Name"));
                backdrop.Category = (string)element.Attribute("Category");
                // Indexing, not Add, so with a duplicate Id the later element wins.
                userBackdrops[id] = backdrop;
            }
            Func<XElement, MapBackdrop> userBackdrop = element =>
            {
                MapBackdrop backdrop;
                // An unknown id gives FormatException instead of KeyNotFoundException, so Load
                // reports it as a bad file.
                if (!userBackdrops.TryGetValue((int)Required(element, "Backdrop"), out backdrop))
                {
                    throw new FormatException("Unknown backdrop.");
                }
                return backdrop;
            };

            foreach (XElement element in root.Elements("UserBackdrop"))
            {
                // The same object is shared with every map that names this id, as it was when
                // saved.
                project.UserBackdrops.Add(userBackdrop(element));
            }

            foreach (XElement mapElement in root.Elements("Map"))
            {
                MapBackdrop backdrop;
                switch ((int)Required(mapElement, "Type"))
                {
                    case ProjectFormat.BlankMap:
                        backdrop = mapLibrary.BlankBackdrop;
                        break;
                    case ProjectFormat.StandardMap:
                        if (!mapLibrary.Backdrops.TryGetValue((string)Required(mapElement, "Backdrop"), out backdrop))
                        {
                            throw new FormatException("Unknown library backdrop.");
                        }
                        break;
                    case ProjectFormat.UserMap:
                        backdrop = userBackdrop(mapElement);
                        break;
                    default:
                        throw new FormatException("Unknown map type.");
                }

                Map map = new Map(backdrop);
                map.SymbolScale = (double)Required(mapElement, "SymbolScale");
                // A missing Script element reads as empty text.
                map.Script = (string)mapElement.Element("Script") ?? "";

                foreach (XElement element in mapElement.Elements("Symbol"))
                {
                    // Only standard symbols are looked up. Any other type, or a name Find does not
                    // resolve, fails as an unknown symbol.
                    Symbol symbol = (int)Required(element, "Type") == ProjectFormat.StandardSymbol ? symbolLibrary.Find((string)Required(element, "Name")) : null;
                    if (symbol == null)
                    {
                        throw new FormatException("Unknown symbol.");
                    }
                    SymbolInstance instance = new SymbolInstance(symbol);
                    instance.Position = new System.Windows.Point((double)Required(element, "X"), (double)Required(element, "Y"));
                    instance.Angle = (double)Required(element, "Angle");
                    instance.Text = (string)element.Attribute("Text");
                    map.SymbolInstances.Add(instance);
                }
                project.Maps.Add(map);
            }
            return project;
        }

        private static XAttribute Optional(string name, string value)
        {
            // A null attribute is ignored as XElement content, so the attribute is simply omitted.
            return value == null ? null : new XAttribute(name, value);
        }

        private static XAttribute Required(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
            {
                // Example message: "Map has no SymbolScale."
                throw new FormatException(element.Name + " has no " + name + ".");
            }
            return attribute;
        }

        private static Stream Entry(ZipFile zip, string name)
        {
            ZipEntry entry = zip[name];
            if (entry == null)
            {
                throw new FormatException("The project file has no " + name + ".");
            }
            // Copied into memory, so the stream is seekable and stays usable apart from the zip.
            // The caller disposes it.
            MemoryStream stream = new MemoryStream();
            entry.Extract(stream);
            stream.Position = 0;
            return stream;
        }

        private static Bitmap ReadPicture(ZipFile zip, string name)
        {
            using (Stream stream = Entry(zip, name))
            {
                try
                {
                    // A GDI+ Bitmap needs its stream open for its whole life. Both are disposed
                    // here, so only what To32bpp returns is kept.
                    using (Bitmap picture = new Bitmap(stream))
                    {
                        return DrawingUtil.To32bpp(picture);
                    }
                }
                catch (ArgumentException e)
                {
                    throw new FormatException("The picture " + name + " is damaged.", e);
                }
            }
        }

        // Line breaks are written as character references, so they read back unchanged.
        private static byte[] XmlBytes(XDocument document)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // UTF-8 without a byte order mark.
                XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, NewLineHandling = NewLineHandling.Entitize };
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    document.Save(writer);
                }
                return stream.ToArray();
            }
        }

        private static byte[] PngBytes(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // PNG keeps the exact pixels, alpha included.
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
