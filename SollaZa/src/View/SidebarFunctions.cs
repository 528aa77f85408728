/*
 * Builds the sidebar panels for symbols, map script, backgrounds and project settings, and wires
 * their controls to the application state in App.Current. Edits to the selected map (symbol scale,
 * script text, background) go through the command buffer, and repeated edits can be grouped into
 * blocks. Project settings are written straight onto App.Current.Project, followed by a mediator
 * message naming what changed. Each Setup method creates a fresh panel, fills its controls from
 * the current state before attaching handlers, and returns the panel.
 */
using SollaZa.Model;
using SollaZa.Model.Commands;
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using SollaZa.PDFImport;
using SollaZa.ViewModel;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SollaZa.View {
    internal static class SidebarFunctions {
        public static SidebarSymbols SetupSidebarSymbols(String selectedSymbolCategory, Grid tabContent) {
            var symbolsPanel = new SidebarSymbols();
            // With no selected map the slider starts at 1.0, and the handler below ignores changes
            // until a map is selected.
            symbolsPanel.symbolScale.Value = App.Current.GetSelectedMap() == null ? 1.0 : App.Current.GetSelectedMap().SymbolScale;

            symbolsPanel.symbolScale.ValueChanged += delegate {
                if (App.Current.GetSelectedMap() != null) {
                    var buffer = App.Current.CommandBuffer;
                    // If the newest command is already a scale change, the current block is
                    // extended rather than a new one begun, so the many ValueChanged events of one
                    // slider drag end up in a single block.
                    if (buffer.Peek() is SetSymbolScaleCommand) {
                        buffer.AppendBlock();
                    } else {
                        buffer.BeginBlock();
                    }
                    App.Current.CommandBuffer.Apply(new SetSymbolScaleCommand(App.Current.GetSelectedMap(), symbolsPanel.symbolScale.Value));
                    buffer.EndBlock();
                }
            };

            var symbolCats = App.Current.SymbolLibrary.Categories.Select(x => x.Key).ToList();
            symbolCats.ForEach(x => symbolsPanel.categoriesCombo.Items.Add(x));
            symbolsPanel.categoriesCombo.SelectedItem = selectedSymbolCategory;

            // The category must be a key of the symbol library, since RefreshSymbolCategory looks
            // it up by key.
            RefreshSymbolCategory(selectedSymbolCategory, symbolsPanel);

            symbolsPanel.categoriesCombo.SelectionChanged += delegate {
                // Writes back to the captured parameter so the closure always holds the category
                // now shown.
                selectedSymbolCategory = (String) symbolsPanel.categoriesCombo.SelectedItem;
                RefreshSymbolCategory(selectedSymbolCategory, symbolsPanel);
            };

            symbolsPanel.symbolPalette.PreviewMouseDown += delegate(Object s, MouseButtonEventArgs e) {
                // Walks up from the clicked element to its list item; clicks on empty palette
                // space find none and are ignored.
                var container = KVisualTreeHelper.FindAncestor<ListViewItem>((DependencyObject) e.OriginalSource);
                if (container != null) {
                    var control = (PaletteSymbolControl) symbolsPanel.symbolPalette.ItemContainerGenerator.ItemFromContainer(container);
                    // The Tag holds the Symbol put there by CreatePaletteSymbolControl.
                    var symbol = (Symbol) control.viewbox.Tag;
                    // Assumes the first child of tabContent is a MapEditorTab; the drag starts on
                    // its map view.
                    var tab = (MapEditorTab) tabContent.Children[0];
                    var mapview = tab.editMapView.mapview2;
                    mapview.BeginDrag(symbol);
                }
            };
          
            return symbolsPanel;
        }

        public static SidebarScript SetupSidebarScript() {
            var scriptEditor = new SidebarScript();

            // Without a selected map no handler is attached, so the box starts empty and its edits
            // are not stored.
            if (App.Current.GetSelectedMap() != null) {
                scriptEditor.scriptBox.Text = App.Current.GetSelectedMap().Script;

                scriptEditor.scriptBox.TextChanged += delegate {
                    var buffer = App.Current.CommandBuffer;
                    var text = scriptEditor.scriptBox.Text;
                    if (buffer.Peek() is SetScriptTextCommand) {
                        var old = ((SetScriptTextCommand) buffer.Peek()).NewText;
                        // Typing extends the current block only while the previous text is
                        // non-empty, not longer than the new text, and does not end in whitespace.
                        // Example: "ab" to "abc" appends; "ab " to "ab c" begins a new block, so
                        // typing is grouped word by word; "abc" to "ab" is shorter, so a deletion
                        // begins a new block.
                        if (old.Length <= text.Length && old.Length > 0 && !Char.IsWhiteSpace(old[old.Length - 1])) {
                            buffer.AppendBlock();
                        } else {
                            buffer.BeginBlock();
                        }
                    } else {
                        buffer.BeginBlock();
                    }
                    App.Current.CommandBuffer.Apply(new SetScriptTextCommand(App.Current.GetSelectedMap(), text));
                    buffer.EndBlock();
                };

            }

            return scriptEditor;
        }

        public static SidebarBackgroundPicker SetupSidebarBackgroundPicker() {
            var backgroundsPanel = new SidebarBackgroundPicker();

            backgroundsPanel.pickColor.Click += delegate {
                var dialog = new System.Windows.Forms.ColorDialog();
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    System.Drawing.Color color = dialog.Color;
                    // The chosen colour becomes a 32 by 24 plain image, and the backdrop rectangle
                    // has the same size; its name is the colour's string form.
                    var plainImage = DrawingUtil.ToBitmapSource(DrawingUtil.CreatePlainImage(32, 24, color));
                    var backdrop = new MapBackdrop(plainImage, new Rect(0, 0, 32, 24), color.ToString(), false);
                    // Applied as a single command, and unlike imported images it is not added to
                    // the project's user backdrops.
                    App.Current.CommandBuffer.Apply(new SetSlideBackgroundCommand(App.Current.GetSelectedMap(), backdrop));
                }
            };

            backgroundsPanel.importImageButton.Click += delegate {
                // The plain image import reuses the importer's shared dialog, while the library
                // import asks for a dialog each time.
                DoImport(BackgroundImporter.importDialog);
            };

            backgroundsPanel.importLibraryImage.Click += delegate {
                DoImport(BackgroundImporter.GetLibraryDialog());
            };

             backgroundsPanel.importFromPDF.Click += delegate {
                 PDFRendering.ImportPDF();
             };

            return backgroundsPanel;
        }

        public static SidebarProjectSettings SetupSidebarProjectSettings() {
            var settings = new SidebarProjectSettings();

            // Settings bypass the command buffer: each handler sets the project property and then
            // broadcasts a message with a null payload, so listeners must read the new value from
            // the project.
            settings.newsTickerCheckBox.IsChecked = App.Current.Project.ShowNewsTicker;
            settings.newsTickerCheckBox.Checked += delegate {
                App.Current.Project.ShowNewsTicker = true;
                App.Current.mediator.NotifyColleagues("NewsTickerChanged", null);
            };
                   
            settings.newsTickerCheckBox.Unchecked += delegate {
                App.Current.Project.ShowNewsTicker = false;
                App.Current.mediator.NotifyColleagues("NewsTickerChanged", null);
            };
            
            settings.newsTickerText.Text = App.Current.Project.NewsTickerText;
            settings.newsTickerText.TextChanged += delegate {
                App.Current.Project.NewsTickerText = settings.newsTickerText.Text;
                App.Current.mediator.NotifyColleagues("NewsTickerChanged", null);
            };

            settings.timestampCheckbox.IsChecked = App.Current.Project.ShowTimestamp;

            settings.timestampCheckbox.Checked += delegate {
                App.Current.Project.ShowTimestamp = true;
                App.Current.mediator.NotifyColleagues("TimestampChanged", null);
            };

            settings.timestampCheckbox.Unchecked += delegate {
                App.Current.Project.ShowTimestamp = false;
                App.Current.mediator.NotifyColleagues("TimestampChanged", null);
            };

            settings.timestampText.Text = App.Current.Project.Timestamp;
            settings.timestampText.TextChanged += delegate {
                App.Current.Project.Timestamp = settings.timestampText.Text;
                App.Current.mediator.NotifyColleagues("TimestampChanged", null);
            };

            settings.watermarkCheckBox.IsChecked = App.Current.Project.ShowWatermark;

            settings.watermarkCheckBox.Checked += delegate{
                App.Current.Project.ShowWatermark = true;
                App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
            };
            
            settings.watermarkCheckBox.Unchecked += delegate {
                App.Current.Project.ShowWatermark = false;
                App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
            };

            settings.watermarkImage.Source = App.Current.Project.WatermarkImage;
            settings.chooseWatermarkImage.Click += delegate {
                ChooseWaterMark(settings);
            };

            RefreshWatermarkLocation(App.Current.Project.WatermarkLocation, settings);

            // Shared by the four corner buttons so that storing, redrawing the buttons and
            // notifying happen in the same order for each one.
            Action<WatermarkLocation> setWatermarkLocation = delegate(WatermarkLocation location) {
                    App.Current.Project.WatermarkLocation = location;
                    RefreshWatermarkLocation(location, settings);
                    App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
            };

            settings.watermarkTL.Checked += delegate { setWatermarkLocation(WatermarkLocation.TopLeft); };
            settings.watermarkTR.Checked += delegate { setWatermarkLocation(WatermarkLocation.TopRight); };
            settings.watermarkBL.Checked += delegate { setWatermarkLocation(WatermarkLocation.BottomLeft); };
            settings.watermarkBR.Checked += delegate { setWatermarkLocation(WatermarkLocation.BottomRight); };

            // A scale that is neither Celsius nor Fahrenheit leaves both buttons unchecked.
            if (App.Current.Project.TemperatureScale == TemperatureScale.Celsius) {
                settings.celsiusButton.IsChecked = true;
            } else if (App.Current.Project.TemperatureScale == TemperatureScale.Fahrenheit) {
                settings.fahrenheitButton.IsChecked = true;
            }

            // Temperature changes send no mediator message, unlike the other settings.
            settings.celsiusButton.Checked += delegate {
                App.Current.Project.TemperatureScale = TemperatureScale.Celsius;
            };
            settings.fahrenheitButton.Checked += delegate {
                App.Current.Project.TemperatureScale = TemperatureScale.Fahrenheit;
            };
            return settings;
        }

        private static void DoImport(OpenFileDialog ofd) {
            // A null backdrop leaves the project, the map and the listeners untouched.
            MapBackdrop backdrop = BackgroundImporter.ImportBackground(ofd, App.Current.GetProjectAspectRatio());
            if (backdrop != null) {
                // The backdrop is stored in the project first, then applied to the selected map,
                // then broadcast with the backdrop itself as payload.
                App.Current.Project.UserBackdrops.Add(backdrop);
                App.Current.CommandBuffer.Apply(new SetSlideBackgroundCommand(App.Current.GetSelectedMap(), backdrop));
                App.Current.mediator.NotifyColleagues("BackdropImported", backdrop);
            }
        }

        private static void ChooseWaterMark(SidebarProjectSettings settings) {
            var ofd = ImagePickerHelper.BuildPicker();
            if (ofd.ShowDialog() == true) {
                String file = ofd.FileName;
                // OnLoad decodes the whole image now, so the file is not kept open afterwards;
                // only the first frame is used, even for images with several frames.
                var bitmapDecoder = BitmapDecoder.Create(new Uri(file, UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                var bitmapSource = bitmapDecoder.Frames[0];
                // The project and the preview image get the same BitmapSource before listeners are
                // told.
                App.Current.Project.WatermarkImage = bitmapSource;
                settings.watermarkImage.Source = bitmapSource;
                App.Current.mediator.NotifyColleagues("WatermarkChanged", null);
            }
        }

        private static void RefreshWatermarkLocation(WatermarkLocation location, SidebarProjectSettings settings) {
            // Sets all four buttons so that exactly one is checked, including when the location is
            // set from code rather than by a click.
            settings.watermarkTL.IsChecked = location == WatermarkLocation.TopLeft;
            settings.watermarkTR.IsChecked = location == WatermarkLocation.TopRight;
            settings.watermarkBL.IsChecked = location == WatermarkLocation.BottomLeft;
            settings.watermarkBR.IsChecked = location == WatermarkLocation.BottomRight;
        }

        private static void RefreshSymbolCategory(String category, SidebarSymbols symbolsPanel) {
            // The palette is cleared and rebuilt with new controls on each call, so nothing from
            // the previous category is kept.
            var symbols = App.Current.SymbolLibrary.Categories[category].Symbols.ToList();
            symbolsPanel.symbolPalette.Items.Clear();
            symbols.ForEach(x => {
                var control = CreatePaletteSymbolControl(x);
                symbolsPanel.symbolPalette.Items.Add(control);
            });
        }

        private static PaletteSymbolControl CreatePaletteSymbolControl(Symbol symbol) {
            var symbolControl = new PaletteSymbolControl();

            var toolTip = new ToolTip();
            var view = new SymbolView();
            // NaN width and height let the view and viewbox size to their content, while the
            // viewbox scales the 25 unit high symbol to the palette item.
            view.Width = Double.NaN;
            view.Height = Double.NaN;
            view.SymbolHeight = 25;

            symbolControl.viewbox.Width = Double.NaN;
            symbolControl.viewbox.Height = Double.NaN;
            symbolControl.viewbox.Child = view;
            symbolControl.viewbox.ToolTip = toolTip;
            view.SymbolFrame = symbol.GetPaletteFrame();
            // The drag handler in SetupSidebarSymbols reads the symbol back from this Tag.
            symbolControl.viewbox.Tag = symbol;
            toolTip.Content = symbol.Description;

            return symbolControl;
        }
    }
}
