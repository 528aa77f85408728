using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SollaZa.Model;
using SollaZa.Model.Commands;
using SollaZa.Model.Document;
using Xunit;

namespace SollaZa.Tests
{
    /// <summary>
    /// Libraries and backdrops for the model tests, built without WPF (which Mono lacks).
    /// </summary>
    internal static class ModelFixtures
    {
        public static SymbolLibrary CreateSymbolLibrary()
        {
            // A fresh folder on every call, so tests that run in parallel never read each other's
            // symbol files.
            string folder = Path.Combine(Path.GetTempPath(), "SollaZaSymbols" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The picture only has to exist, because each symbol's Images attribute names this
            // file.
            using (Bitmap picture = new Bitmap(8, 8))
            {
                picture.Save(Path.Combine(folder, "a.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            // Two temperature symbols, each tagged with its own Scale, let the scale test see
            // which of them the library lists.
            File.WriteAllText(Path.Combine(folder, SymbolLibrary.FileName),
                "<Symbols><Category Name=\"General\">" +
                "<Symbol Name=\"Sun\" Images=\"a.png\" />" +
                "<Symbol Name=\"Temp C\" Images=\"a.png\" Text=\"20°C\" Scale=\"Celsius\" />" +
                "<Symbol Name=\"Temp F\" Images=\"a.png\" Text=\"68°F\" Scale=\"Fahrenheit\" />" +
                "</Category></Symbols>");
            return new SymbolLibrary(folder);
        }

        public static MapBackdrop CreateBackdrop(string name, int width, int height, System.Windows.Rect criticalRegion)
        {
            return new MapBackdrop(DrawingUtil.CreatePlainImage(width, height, Color.FromArgb(255, 10, 20, 30)), criticalRegion, name);
        }

        /// <summary>
        /// The MapLibrary constructor draws its swatches through WPF, so the library is assembled
        /// from GDI backdrops instead.
        /// </summary>
        public static MapLibrary CreateMapLibrary()
        {
            // GetUninitializedObject runs no constructor, so every field stays at its default
            // unless it is set below. The field names must match MapLibrary's private fields, or
            // GetField returns null and the call throws.
            MapLibrary library = (MapLibrary)FormatterServices.GetUninitializedObject(typeof(MapLibrary));
            var backdrops = new Dictionary<string, MapBackdrop>();
            foreach (string name in new[] { "White", "Cream" })
            {
                backdrops.Add(name, CreateBackdrop(name, 32, 24, new System.Windows.Rect(0, 0, 32, 24)));
            }
            typeof(MapLibrary).GetField("backdrops", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(library, backdrops);
            // The blank backdrop is the same instance as the "White" entry, not a separate copy.
            typeof(MapLibrary).GetField("blankBackdrop", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(library, backdrops["White"]);
            return library;
        }
    }

    public class ModelTests
    {
        private static Map CreateMap()
        {
            return new Map(ModelFixtures.CreateBackdrop("a", 40, 30, new System.Windows.Rect(0, 0, 40, 30)));
        }

        [Fact]
        public void ABlockIsOneUndoStepAndAppendBlockJoinsTheLastStep()
        {
            var buffer = new CommandBuffer();
            var map = CreateMap();
            var instance = new SymbolInstance(ModelFixtures.CreateSymbolLibrary().Find("Sun"));

            buffer.Apply(new AddSymbolCommand(map, instance));
            buffer.BeginBlock();
            buffer.Apply(new SetSymbolScaleCommand(map, 1.5));
            buffer.Apply(new SetSymbolScaleCommand(map, 2.0));
            buffer.EndBlock();
            // AppendBlock reopens the last step, so the rotation is undone together with both
            // scale changes.
            buffer.AppendBlock();
            buffer.Apply(new RotateSymbolCommand(instance, 0, 10));
            buffer.EndBlock();
            // An empty block leaves no step.
            buffer.BeginBlock();
            buffer.EndBlock();
            buffer.Apply(new SetScriptTextCommand(map, "rain"));
            // Peek returns the newest command on the undo stack.
            Assert.IsType<SetScriptTextCommand>(buffer.Peek());

            buffer.Undo();
            Assert.Equal("", map.Script);
            // After undoing the script, the top step is the joined block, and its last command is
            // the rotation.
            Assert.IsType<RotateSymbolCommand>(buffer.Peek());
            buffer.Undo();
            Assert.Equal(0, instance.Angle);
            // 1.0 is the scale of a new map, so both scale commands were undone by that single
            // step.
            Assert.Equal(1.0, map.SymbolScale);
            Assert.Single(map.SymbolInstances);
            // Three steps in all: add, the joined block, and the script. The empty block added
            // none.
            buffer.Undo();
            Assert.Empty(map.SymbolInstances);
            Assert.False(buffer.CanUndo);
            Assert.Null(buffer.Peek());
        }

        [Fact]
        public void CommandsOnAMapUndoAndRedoWithTheirEvents()
        {
            var buffer = new CommandBuffer();
            var project = new Project();
            var first = CreateMap();
            var second = CreateMap();
            var library = ModelFixtures.CreateSymbolLibrary();
            var instance = new SymbolInstance(library.Find("Temp C"));
            var newBackdrop = ModelFixtures.CreateBackdrop("b", 40, 30, new System.Windows.Rect(0, 0, 40, 30));
            var oldBackdrop = first.MapBackdrop;
            var events = new List<string>();
            instance.PositionChanged += delegate { events.Add("position"); };
            instance.AngleChanged += delegate { events.Add("angle"); };
            instance.TextChanged += delegate { events.Add("text"); };
            first.BackdropChanged += delegate { events.Add("backdrop"); };
            int undoRedo = 0, changes = 0;
            buffer.UndoRedoCompleted += delegate { undoRedo++; };
            buffer.Changed += delegate { changes++; };

            buffer.Apply(new AddMapCommand(project, first, 0));
            buffer.Apply(new AddMapCommand(project, second, 1));
            buffer.Apply(new RemoveMapCommand(project, first));
            buffer.Apply(new AddSymbolCommand(second, instance));
            buffer.Apply(new MoveSymbolCommand(instance, new System.Windows.Point(0.25, 0.5)));
            buffer.Apply(new RotateSymbolCommand(instance, 0, 45));
            buffer.Apply(new SetSymbolTextCommand(instance, "25°C"));
            buffer.Apply(new SetSlideBackgroundCommand(first, newBackdrop));
            Assert.Equal(new[] { second }, project.Maps);
            // Only the symbol and backdrop commands raise these events, and they arrive in the
            // order the commands were applied.
            Assert.Equal(new[] { "position", "angle", "text", "backdrop" }, events);

            // Six undos revert commands 8 back to 3, so both maps are added again and the removal
            // is gone.
            for (int i = 0; i < 6; i++)
            {
                buffer.Undo();
            }
            Assert.Equal(new[] { first, second }, project.Maps);
            Assert.Empty(second.SymbolInstances);
            Assert.Equal(new System.Windows.Point(0, 0), instance.Position);
            Assert.Equal(0, instance.Angle);
            Assert.Equal("20°C", instance.Text);
            Assert.Same(oldBackdrop, first.MapBackdrop);
            Assert.Equal(6, undoRedo);

            buffer.Redo();
            Assert.Equal(new[] { second }, project.Maps);
            Assert.True(buffer.CanRedo);
            // A new command drops what could still be redone.
            buffer.Apply(new SetScriptTextCommand(second, "x"));
            Assert.False(buffer.CanRedo);
            // Changed fires once for each apply, undo and redo: 8 applies, 6 undos, 1 redo and 1
            // more apply.
            Assert.Equal(8 + 6 + 1 + 1, changes);
        }

        [Fact]
        public void BackdropRegionFollowsTheViewAspectAroundTheCriticalRegion()
        {
            // A 16:9 picture whose 4:3 critical region sits at its right edge.
            var backdrop = ModelFixtures.CreateBackdrop("wide", 1600, 900, new System.Windows.Rect(400, 0, 1200, 900));

            // The critical region is exactly 4:3 (1200 × 900), so it comes back unchanged. At 16:9
            // the region is the whole picture.
            Assert.Equal(new System.Windows.Int32Rect(400, 0, 1200, 900), backdrop.GetGDIRegionForAspect(4f / 3f));
            Assert.Equal(new System.Windows.Int32Rect(0, 0, 1600, 900), backdrop.GetGDIRegionForAspect(16f / 9f));
            // Wider than the picture allows: the largest such region, kept inside the picture.
            Assert.Equal(new System.Windows.Int32Rect(0, 150, 1600, 600), backdrop.GetGDIRegionForAspect(8f / 3f));

            // A 4:3 view shows only the 4:3 critical region, so that region fills the view. A view
            // at the picture's own size keeps the region's pixel position.
            Assert.Equal(new System.Windows.Rect(0, 0, 640, 480), backdrop.CriticalRegionForView(new System.Windows.Size(640, 480)));
            Assert.Equal(new System.Windows.Rect(400, 0, 1200, 900), backdrop.CriticalRegionForView(new System.Windows.Size(1600, 900)));
        }

        [Fact]
        public void TemperatureSymbolsFollowTheProjectScale()
        {
            var library = ModelFixtures.CreateSymbolLibrary();
            var project = new Project();
            library.Project = project;
            int changes = 0;
            project.TemperatureScaleChanged += delegate { changes++; };

            // "Sun" has no Scale and is always listed. With the project's starting scale, only the
            // Celsius symbol appears.
            Assert.Equal(new[] { "Sun", "Temp C" }, library.Categories["General"].Symbols.Select(s => s.Name));
            project.TemperatureScale = TemperatureScale.Fahrenheit;
            Assert.Equal(new[] { "Sun", "Temp F" }, library.Categories["General"].Symbols.Select(s => s.Name));
            // One change of scale raises exactly one event.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ClonedMapForTheStudioKeepsItsContentWhenTheSlideIsEdited()
        {
            var library = ModelFixtures.CreateSymbolLibrary();
            var map = CreateMap();
            map.Script = "Good evening";
            map.SymbolInstances.Add(new SymbolInstance(library.Find("Sun")) { Position = new System.Windows.Point(1, 2) });

            // The clone gets a new Id, and its own script and symbol instances, but shares the
            // backdrop instance.
            var copy = map.Clone();
            map.Script = "changed";
            map.SymbolInstances[0].Position = new System.Windows.Point(3, 4);
            map.SymbolInstances.Clear();

            Assert.NotEqual(map.Id, copy.Id);
            Assert.Equal("Good evening", copy.Script);
            Assert.Equal(new System.Windows.Point(1, 2), copy.SymbolInstances.Single().Position);
            Assert.Same(map.MapBackdrop, copy.MapBackdrop);
        }

        [Fact]
        public void ZoomToRectFitsTheContentAspectCentred()
        {
            // 4:3 in 1920 × 1080 is limited by height: 1080 × 4 / 3 = 1440 wide, x = (1920 − 1440)
            // / 2 = 240. 2:1 in 100 × 100 at (10, 10) gives 50 high, y = 10 + (100 − 50) / 2 = 35.
            Assert.Equal(new Rectangle(240, 0, 1440, 1080), DrawingUtil.ZoomToRect(new Size(4, 3), new Rectangle(0, 0, 1920, 1080)));
            Assert.Equal(new Rectangle(10, 35, 100, 50), DrawingUtil.ZoomToRect(new Size(200, 100), new Rectangle(10, 10, 100, 100)));
        }
    }
}
