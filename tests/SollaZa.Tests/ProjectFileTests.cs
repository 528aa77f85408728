using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using SollaZa.Model;
using SollaZa.Model.Document;
using Xunit;

namespace SollaZa.Tests
{
    public class ProjectFileTests
    {
        private static string TempFile()
        {
            // A unique name per call, so parallel tests never share a project file.
            return Path.Combine(Path.GetTempPath(), "SollaZa" + Guid.NewGuid().ToString("N") + ".ksicp");
        }

        /// <summary>
        /// Bitmap has no value equality, so pictures are compared by their BMP-encoded bytes, which
        /// cover both size and pixels.
        /// </summary>
        private static byte[] Pixels(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                return stream.ToArray();
            }
        }

        [Fact]
        public void SavedProjectLoadsBackEqual()
        {
            var mapLibrary = ModelFixtures.CreateMapLibrary();
            var symbolLibrary = ModelFixtures.CreateSymbolLibrary();
            // A fractional X checks that a non-integer critical region survives the round trip.
            var photo = ModelFixtures.CreateBackdrop("photo", 64, 36, new System.Windows.Rect(8.5, 0, 48, 36));
            photo.Category = "Imported";
            // One changed pixel makes the test fail if the saved picture loses its pixel data.
            photo.GDISource.SetPixel(3, 4, Color.FromArgb(255, 200, 100, 50));

            var project = new Project
            {
                ShowNewsTicker = true,
                NewsTickerText = "Storm warning\r\nRoads closed",
                ShowWatermark = true,
                WatermarkLocation = WatermarkLocation.TopRight,
                ShowTimestamp = true,
                Timestamp = null,
                TemperatureScale = TemperatureScale.Fahrenheit,
                WatermarkGDISource = DrawingUtil.CreatePlainImage(5, 4, Color.Red)
            };
            project.UserBackdrops.Add(photo);
            var blank = new Map(mapLibrary.BlankBackdrop) { Script = "Line one\r\nLine two  ", SymbolScale = 1.75 };
            blank.SymbolInstances.Add(new SymbolInstance(symbolLibrary.Find("Temp F")) { Position = new System.Windows.Point(-0.125, 0.3), Angle = 12.5, Text = "70°F" });
            // A null symbol text must round-trip, just as an overridden text does.
            blank.SymbolInstances.Add(new SymbolInstance(symbolLibrary.Find("Sun")) { Text = null });
            project.Maps.Add(blank);
            project.Maps.Add(new Map(mapLibrary.Backdrops["Cream"]));
            project.Maps.Add(new Map(photo));

            string file = TempFile();
            ProjectFile.Save(project, file, mapLibrary);
            Project loaded = ProjectFile.Load(file, mapLibrary, symbolLibrary);
            File.Delete(file);

            Assert.True(loaded.ShowNewsTicker);
            Assert.Equal(project.NewsTickerText, loaded.NewsTickerText);
            Assert.True(loaded.ShowWatermark);
            Assert.Equal(WatermarkLocation.TopRight, loaded.WatermarkLocation);
            Assert.True(loaded.ShowTimestamp);
            Assert.Null(loaded.Timestamp);
            Assert.Equal(TemperatureScale.Fahrenheit, loaded.TemperatureScale);
            Assert.Equal(Pixels(project.WatermarkGDISource), Pixels(loaded.WatermarkGDISource));

            Assert.Equal(3, loaded.Maps.Count);
            // Library backdrops resolve back to the library's own instances. A user backdrop is
            // loaded once, and that instance is shared by its map and UserBackdrops.
            Assert.Same(mapLibrary.BlankBackdrop, loaded.Maps[0].MapBackdrop);
            Assert.Same(mapLibrary.Backdrops["Cream"], loaded.Maps[1].MapBackdrop);
            MapBackdrop loadedPhoto = loaded.Maps[2].MapBackdrop;
            Assert.Same(loadedPhoto, loaded.UserBackdrops.Single());
            Assert.Equal("photo", loadedPhoto.Name);
            Assert.Equal("Imported", loadedPhoto.Category);
            Assert.Equal(photo.CriticalRegion, loadedPhoto.CriticalRegion);
            Assert.Equal(Pixels(photo.GDISource), Pixels(loadedPhoto.GDISource));

            Map loadedBlank = loaded.Maps[0];
            Assert.Equal(blank.Script, loadedBlank.Script);
            Assert.Equal(1.75, loadedBlank.SymbolScale);
            // A map whose scale was never set loads with 1.0.
            Assert.Equal(1.0, loaded.Maps[1].SymbolScale);
            Assert.Equal(blank.SymbolInstances.Select(s => Tuple.Create(s.Symbol, s.Position, s.Angle, s.Text)),
                loadedBlank.SymbolInstances.Select(s => Tuple.Create(s.Symbol, s.Position, s.Angle, s.Text)));
        }

        [Fact]
        public void FileOfAnotherVersionOrShapeIsRefused()
        {
            var mapLibrary = ModelFixtures.CreateMapLibrary();
            var symbolLibrary = ModelFixtures.CreateSymbolLibrary();
            var project = new Project();
            project.Maps.Add(new Map(mapLibrary.BlankBackdrop));
            string file = TempFile();
            ProjectFile.Save(project, file, mapLibrary);

            string content;
            using (var zip = ZipFile.Read(file))
            using (var stream = new MemoryStream())
            {
                zip["Project.xml"].Extract(stream);
                content = Encoding.UTF8.GetString(stream.ToArray());
            }
            string older = content.Replace("Version=\"" + ProjectFormat.VersionId + "\"", "Version=\"" + (ProjectFormat.VersionId - 1) + "\"");
            // This guards against the replacement missing, which would make the next check load a
            // valid file.
            Assert.NotEqual(content, older);
            using (var zip = ZipFile.Read(file))
            {
                zip.UpdateEntry("Project.xml", older, Encoding.UTF8);
                zip.Save();
            }
            Assert.Throws<FormatException>(() => ProjectFile.Load(file, mapLibrary, symbolLibrary));

            using (var zip = ZipFile.Read(file))
            {
                // Prepending digits makes the number overflow an int, and that must still surface
                // as FormatException.
                zip.UpdateEntry("Project.xml", content.Replace("WatermarkLocation=\"", "WatermarkLocation=\"99999999999"), Encoding.UTF8);
                zip.Save();
            }
            Assert.Throws<FormatException>(() => ProjectFile.Load(file, mapLibrary, symbolLibrary));

            // A file that is not a zip archive is refused, even though it looks like project XML.
            File.WriteAllText(file, "<Project Version=\"16\" />");
            Assert.Throws<FormatException>(() => ProjectFile.Load(file, mapLibrary, symbolLibrary));

            File.Delete(file);
            // A missing file gives FileNotFoundException, not FormatException.
            Assert.Throws<FileNotFoundException>(() => ProjectFile.Load(file, mapLibrary, symbolLibrary));
        }
    }
}
