/*
 * Holds a name-keyed catalogue of map backdrops, filled at construction with solid-colour
 * swatches, and defines integer codes for project files. MapLibrary builds each swatch through
 * AddPlainBackground, which registers it in the dictionary that the category queries and the
 * reverse name lookup read. ProjectFormat maps watermark locations to and from integers, with
 * BottomLeft as the fallback in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Drawing;
using SollaZa.Model.Document;
using System.Windows;

namespace SollaZa.Model
{
    public class MapLibrary
    {
        public MapBackdrop BlankBackdrop { get { return blankBackdrop; } }
        /// <summary>
        /// Returns the same White swatch as BlankBackdrop.
        /// </summary>
        public MapBackdrop DefaultBackdrop { get { return blankBackdrop; } }

        private MapBackdrop blankBackdrop;

        public IDictionary<string, MapBackdrop> Backdrops { get { return backdrops; } }
        private Dictionary<string, MapBackdrop> backdrops = new Dictionary<string, MapBackdrop>();

        public MapLibrary()
        {
            // White is created first and kept in blankBackdrop, so both backdrop properties are
            // set before any other swatch exists.
            blankBackdrop = AddPlainBackground("White", System.Drawing.Color.FromArgb(0xFF, 0xFF, 0xFF));

            AddPlainBackground("Cream", System.Drawing.Color.FromArgb(0xFF, 0xF5, 0xD1));
            AddPlainBackground("Sky blue", System.Drawing.Color.FromArgb(0xB5, 0xDA, 0xFF));
            AddPlainBackground("Pale green", System.Drawing.Color.FromArgb(0xD2, 0xFF, 0xBC));
            AddPlainBackground("Fire brick red", System.Drawing.Color.FromArgb(0xFF, 0x33, 0x30));
            AddPlainBackground("Cornflower blue", System.Drawing.Color.FromArgb(0x68, 0x81, 0xFF));
            AddPlainBackground("Orchid", System.Drawing.Color.FromArgb(0xA2, 0x32, 0xF2));
        }

        /// <summary>
        /// Each swatch is a 32 by 24 image whose bounds match its pixel size, filed under "Plain
        /// Colour". Dictionary.Add throws on a repeated name, so each name passed here must be
        /// unique.
        /// </summary>
        private MapBackdrop AddPlainBackground(string name, Color color)
        {
            BitmapSource image = DrawingUtil.ToBitmapSource(DrawingUtil.CreatePlainImage(32, 24, color));
            Rect bounds = new Rect(0, 0, 32, 24);
            MapBackdrop backdrop = new MapBackdrop(image, bounds, name, false);
            backdrop.Category = "Plain Colour";
            backdrops.Add(backdrop.Name, backdrop);
            return backdrop;
        }

        public IEnumerable<string> GetCategories()
        {
            // With only the constructor's entries this yields the single "Plain Colour" category,
            // because Distinct collapses repeats.
            return (from bg in backdrops.Values select bg.Category).Distinct();
        }

        public IEnumerable <MapBackdrop> BackgroundsForCategory(string category)
        {
            return from bg in backdrops.Values where bg.Category == category select bg;
        }

        public string BackdropName(MapBackdrop bg)
        {
            // Reverse lookup by value. Single throws if bg is absent or stored under more than one
            // key.
            return (from x in backdrops where x.Value == bg select x).Single().Key;
        }
    }

    public static class ProjectFormat
    {
        // Used for detecting invalid / old file formats. Increase this to make a backward-incompatible
        // change to the project file format (e.g. if you rename some elements)
        public const long VersionId = 16;

        public const int StandardSymbol = 1;
        public const int UserSymbol = 2;

        public const int StandardMap = 1;
        public const int UserMap = 2;
        public const int BlankMap = 3;

        public static int SerialiseLocation(WatermarkLocation location)
        {
            switch (location)
            {
                // Values outside the four named cases are written as 3, which reads back as
                // BottomLeft.
                default: return 3;
                case WatermarkLocation.TopLeft: return 0;
                case WatermarkLocation.TopRight: return 1;
                case WatermarkLocation.BottomRight: return 2;
                case WatermarkLocation.BottomLeft: return 3;
            }
        }

        public static WatermarkLocation DeserialiseLocation(int value)
        {
            switch (value)
            {
                // Any unknown integer becomes BottomLeft, so each of the four known locations
                // survives a write and read unchanged.
                default: return WatermarkLocation.BottomLeft;
                case 0: return WatermarkLocation.TopLeft;
                case 1: return WatermarkLocation.TopRight;
                case 2: return WatermarkLocation.BottomRight;
                case 3: return WatermarkLocation.BottomLeft;
            }
        }
    }
}
