using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Resources;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Reflection;
using SollaZa.MVVMLib;
using SollaZa.Model.Commands;
using SollaZa.Model.Document;
using GongSolutions.Wpf.DragDrop;
using WeatherMap;
using Microsoft.Win32;
using SollaZa.NewRecordingStudio.View;

namespace SollaZa.ViewModel
{
    /// <summary>
    /// View model for the editing screen, and the drag source and drop target for reordering
    /// slides. It turns mediator notifications into property change notifications for the
    /// watermark, ticker and timestamp overlays.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, IDropTarget, IDragSource
    {
        private ResourceManager resourceManager;
        private App app;
        private Project project;
        private Mediator mediator;
        private bool animateNewsTicker = true;

        public MainWindowViewModel(App app, Mediator mediator)
        {
            this.app = app;
            this.mediator = mediator;
            
            _CommandBindings = new CommandBindingCollection();

            FileViewModel = new FileViewModel(CommandBindings);
            HelpViewModel = new HelpViewModel();
            PaletteViewModel = new PaletteViewModel(app);
            ProjectSettings = new ProjectSettingsViewModel(mediator, app);

            resourceManager = new ResourceManager("SollaZa.View.StringTable", Assembly.GetExecutingAssembly());

            app.ProjectChanged += app_ProjectChanged;
            app.SelectedSlideIndexChanged += (sender, args) => OnPropertyChanged("EditorVisibility");
            // Runs the handler once for the project already loaded, so the subscriptions and the
            // first selection are set up as if a project had just been opened.
            app_ProjectChanged(this, new ProjectChangeEventArgs(null, app.Project));

            mediator.Register("TimestampChanged", a => {
                OnPropertyChanged("TimestampVisibility");
                OnPropertyChanged("Timestamp");
            });

            mediator.Register("NewsTickerChanged", a => {
                OnPropertyChanged("NewsTickerVisibility");
                OnPropertyChanged("NewsTickerText");
            });

            mediator.Register("WatermarkChanged", a => {
                // These are ugly names for generic events. Here it covers Watermark image, visibility, and corner locations.
                OnPropertyChanged("WatermarkImage");
                OnPropertyChanged("WatermarkVisibility");
                OnPropertyChanged("HorizontalWatermarkAlignment");
                OnPropertyChanged("VerticalWatermarkAlignment");
            });

            mediator.Register("DisableAnimation", a => AnimateNewsTicker = false);
            mediator.Register("EnableAnimation", a => AnimateNewsTicker = true);

            CommandBinding undoBinding = new CommandBinding(ApplicationCommands.Undo, UndoExecuted, UndoCanExecute);
            // The binding is registered for the class and also placed in CommandBindings, so the
            // view can attach it.
            CommandManager.RegisterClassCommandBinding(typeof(MainWindowViewModel), undoBinding);
            this.CommandBindings.Add(undoBinding);

            CommandBinding redoBinding = new CommandBinding(ApplicationCommands.Redo, RedoExecuted, RedoCanExecute);
            CommandManager.RegisterClassCommandBinding(typeof(MainWindowViewModel), redoBinding);
            this.CommandBindings.Add(redoBinding);
        }

        private void UndoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            app.CommandBuffer.Undo();
        }

        private void UndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = app.CommandBuffer.CanUndo;
        }

        private void RedoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            app.CommandBuffer.Redo();
        }

        private void RedoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = app.CommandBuffer.CanRedo;
        }


 
        void IDragSource.StartDrag(DragInfo dragInfo)
        {
            dragInfo.Effects = DragDropEffects.Move;

            if (dragInfo.SourceItem is SymbolViewModel)
            {
                // A drag that starts on a symbol moves the whole slide that holds it.
                dragInfo.Data = (dragInfo.SourceItem as SymbolViewModel).Parent;
            }
            else if(dragInfo.SourceItem is UICollectionItem<int, MapViewModel>)
            {
                UICollectionItem<int, MapViewModel> item = (UICollectionItem<int, MapViewModel>)dragInfo.SourceItem;
                dragInfo.Data = item.Value;
            }
            
        }

        void IDropTarget.DragOver(DropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }

        void IDropTarget.Drop(DropInfo dropInfo)
        {
            MapViewModel map = dropInfo.Data as MapViewModel;
            // Only slide items are expected here. Data from a symbol drag is its parent
            // MapViewModel, so the dragged map is looked up by reference.
            int oldIndex = project.Maps.IndexOf(map.Map);
            // InsertIndex counts the dragged slide's old position, so moving down needs one
            // subtracted. Example: dragging slide 1 to InsertIndex 4 in five slides takes it out
            // first, and it lands at index 3.
            int newIndex = oldIndex >= dropInfo.InsertIndex ? dropInfo.InsertIndex : dropInfo.InsertIndex - 1;
            project.Maps.Move(oldIndex, newIndex);
            // The selection follows the moved slide. A move is no removal, so
            // Maps_CollectionChanged queues no selection change of its own.
            app.SelectedSlideIndex = newIndex;
        }

        RelayCommand deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new RelayCommand((a) => { Delete(); }, param => true);
                }
                return deleteCommand;
            }
        }

        private void Delete()
        {
            if (app.SelectedSlideIndex.HasValue)
            {
                app.CommandBuffer.Apply(new RemoveMapCommand(app.Project, app.GetSelectedMap()));
            }
        }

        private readonly CommandBindingCollection _CommandBindings;
        public CommandBindingCollection CommandBindings
		{
			get
			{
				return _CommandBindings;
			}
		}

        
        

        void app_ProjectChanged(object sender, ProjectChangeEventArgs e)
        {
            // Unsubscribing from the old project stops its events from reaching this view model
            // after a switch.
            if (e.OldProject != null)
            {
                e.OldProject.TemperatureScaleChanged -= Project_TemperatureScaleChanged;
                e.OldProject.Maps.CollectionChanged -= Maps_CollectionChanged;
            }

            project = e.NewProject;

            // The selection is cleared before the new project is subscribed, so an index from the
            // old project never refers to the new project's maps.
            app.SelectedSlideIndex = null;

            if (e.NewProject != null)
            {
                e.NewProject.Maps.CollectionChanged += Maps_CollectionChanged;
                e.NewProject.TemperatureScaleChanged += Project_TemperatureScaleChanged;
                Project_TemperatureScaleChanged(this, null);

                if (e.NewProject.Maps.Count > 0)
                {
                    app.SelectedSlideIndex = 0;
                }
            }

            // Invoke on these mediator events to change to new properties.
            mediator.NotifyColleagues("TimestampChanged", null);
            mediator.NotifyColleagues("NewsTickerChanged", null);
            mediator.NotifyColleagues("WatermarkChanged", null);
        }



        // Select a new appropriate map when we delete the one that is currently selected.
        private void Maps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Remove
                || !app.SelectedSlideIndex.HasValue)
            {
                return;
            }

            // The selection is recalculated only for removals. Adds and moves leave the index as
            // it is.
            int? newIndex = app.SelectedSlideIndex;

            if (app.Project.Maps.Count == 0)
            {
                newIndex = null;
            }
            else
            {
                // These are the zero-based first and last position of the deleted maps.
                int rangeStart = e.OldStartingIndex;
                int rangeEnd = e.OldStartingIndex + e.OldItems.Count; // This is after the last removal of the range.

                // If the current map is in the range we deleted, move to the earliest index of that range, or the last map, whichever comes first.
                if (app.SelectedSlideIndex.Value >= rangeStart && app.SelectedSlideIndex.Value < rangeEnd)
                {
                    // Math.Min prevents a problem where the users selects delete when selecting the last map.
                    newIndex = Math.Min(rangeStart, app.Project.Maps.Count - 1);
                }
                // If we've deleted something after the current map then no adjustment is needed.
                // If we've deleted something before the current map then move the index down by the number we've deleted.
                else if (app.SelectedSlideIndex.Value >= rangeEnd)
                {
                    // Example: deleting indexes 1 and 2 while index 4 is selected gives a width of
                    // 2, so the selection becomes 2.
                    int deleteWidth = rangeEnd - rangeStart;
                    newIndex -= deleteWidth; // newIndex was copied from app.SelectedSlideIndex and can safely be decremented here.
                }
            }

           
            if (newIndex != app.SelectedSlideIndex)
            {
                // Deferred to DataBind priority so the new selection is applied after the
                // collection change has finished notifying its listeners.
                App.Current.Dispatcher.BeginInvoke(new Action(() => app.SelectedSlideIndex = newIndex), System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        private void Project_TemperatureScaleChanged(object sender, EventArgs e)
        {
        }

        private void selectedSlide_ScriptChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("ScriptText");
        }

        private void AddSlide()
        {
            Map newMap = new Map(app.MapLibrary.DefaultBackdrop);
            int newIndex = App.Current.Project.Maps.Count;
            App.Current.CommandBuffer.Apply(new AddMapCommand(App.Current.Project, newMap, newIndex));
            app.SelectedSlideIndex = newIndex;
        }

        private void ShowProjectSettings()
        {
            ProjectSettings.IsOpen = true;
        }

        public string ScriptText
        {
            get
            {
                if (app.GetSelectedMap() != null)
                {
                    return app.GetSelectedMap().Script;
                }

                return "";
            }

            set
            {
                if (app.GetSelectedMap() == null)
                {
                    return;
                }

                // We need to handle the case where the user types two successive characters.
                // By default, they would each be their own command, and when they hit "undo" it would 
                // only delete one character. To group them, we look at the most recent comment in our command
                // buffer and see if it was a ScriptChanged command. If it was we will attempt to add the new
                // change to the existing command.

                CommandBuffer commandBuffer = App.Current.CommandBuffer;

                if (commandBuffer.Peek() is SetScriptTextCommand)
                {
                    // We need to handle one more case. Suppose the user were to type "Go to Palmetto Bay" .
                    // That's 18 characters and would be entered twice for undo so "Go" would be entered as:
                    // G, Go, Go, Go, G, Go, Go. To solve this problem, we record the previous text
                    // and if there was a space the user typed, we start a new command.
                    string oldText = (((SetScriptTextCommand)commandBuffer.Peek()).NewText);

                    // A new undo step starts when text is deleted, when the previous text was
                    // empty, or after a whitespace character. Typed words then undo one at a time.
                    Boolean startNewCommand = oldText.Length > value.Length // If the user deleted stuff, we start a new block.
                        || oldText.Length == 0 // An empty previous text always starts a new block.
                        || Char.IsWhiteSpace(oldText[oldText.Length-1]); // Leave blocks of text with spaces at the end.

                    // By beginning a new block we disable the grouping feature. 
                    if (startNewCommand)
                    {
                        commandBuffer.BeginBlock();
                    }
                    else
                    {
                        commandBuffer.AppendBlock();
                    }
                }
                 // If it's not the same type of command we just start a new block.
                else
                {
                    commandBuffer.BeginBlock();
                }
           
                // This command must run inside the block that was opened or appended above.
                // EndBlock closes the block after every keystroke.
                App.Current.CommandBuffer.Apply(new SetScriptTextCommand(app.GetSelectedMap(), value));
                commandBuffer.EndBlock();
                OnPropertyChanged("ScriptText");
            }
        }

        public double SlideSymbolScale
        {
            get
            {
                if (app.GetSelectedMap() != null)
                {
                    return app.GetSelectedMap().SymbolScale;
                }

                return 1;
            }

            set
            {
                // Valid in range?
                if (app.GetSelectedMap() == null)
                {
                    return;
                }

                // An unchanged value returns early so that no empty undo step is recorded.
                if (app.GetSelectedMap().SymbolScale == value)
                {
                    return;
                }

                // Same command grouping as ScriptText command above.
                CommandBuffer commandBuffer = app.CommandBuffer;

                // Successive scale changes, such as a slider drag, join one block and undo in a
                // single step.
                if (commandBuffer.Peek() is SetSymbolScaleCommand)
                {
                    commandBuffer.AppendBlock();
                }
                else
                {
                    commandBuffer.BeginBlock();
                }
       
                App.Current.CommandBuffer.Apply(new SetSymbolScaleCommand(app.GetSelectedMap(), value));
                commandBuffer.EndBlock();
                OnPropertyChanged("SlideSymbolScale");
            }
        }

        public PaletteViewModel PaletteViewModel { get; private set; }

        public Visibility EditorVisibility
        {
            get
            {
                if (!app.SelectedSlideIndex.HasValue)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public FileViewModel FileViewModel { get; private set; }
        public ProjectSettingsViewModel ProjectSettings { get; private set; }
        public HelpViewModel HelpViewModel { get; private set; }

        RelayCommand addSlideCommand;
        public ICommand AddSlideCommand
        {
            get
            {
                if (addSlideCommand == null)
                {
                    addSlideCommand = new RelayCommand((a) => { AddSlide(); }, param => true);
                }
                return addSlideCommand;
            }
        }

        RelayCommand projectSettingsCommand;
        public ICommand ProjectSettingsCommand
        {
            get
            {
                if (projectSettingsCommand == null)
                {
                    projectSettingsCommand = new RelayCommand((a) => { ShowProjectSettings(); }, param => true);
                }
                return projectSettingsCommand;
            }
        }

        public Visibility NewsTickerVisibility
        {
            get
            {
                if(project == null)
                {
                    return Visibility.Hidden;
                }

                if(!project.ShowNewsTicker)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }



        public string NewsTickerText
        {
            get
            {
                if(project == null || project.NewsTickerText == null)
                {
                    return "";
                }

                // The stored ticker text is converted for display by NewsTickerHelper.
                return NewsTickerHelper.ToDisplayFormat(project.NewsTickerText);
            }
        }

        public bool AnimateNewsTicker
        {
            get
            {
                return animateNewsTicker;
            }
            set
            {
                animateNewsTicker = value;
                OnPropertyChanged("AnimateNewsTicker");
            }
        }

        public BitmapSource WatermarkImage
        {
            get { return project == null ? null : project.WatermarkImage; }
        }

        public Visibility WatermarkVisibility
        {
            get
            {
                if (project == null)
                {
                    return Visibility.Hidden;
                }

                if (!project.ShowWatermark)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public HorizontalAlignment HorizontalWatermarkAlignment
        {
            get
            {
                // Any location that is not a left corner, or no project, aligns to the right.
                if (project != null && (project.WatermarkLocation == WatermarkLocation.TopLeft
                    || project.WatermarkLocation == WatermarkLocation.BottomLeft))
                {
                    return HorizontalAlignment.Left;
                }
                return HorizontalAlignment.Right;
            }
        }

        public VerticalAlignment VerticalWatermarkAlignment
        {
            get
            {
                if (project != null && (project.WatermarkLocation == WatermarkLocation.TopLeft
                    || project.WatermarkLocation == WatermarkLocation.TopRight))
                {
                    return VerticalAlignment.Top;
                }

                return VerticalAlignment.Bottom;
            }
        }

        public Visibility TimestampVisibility
        {
            get
            {
                if (project == null)
                {
                    return Visibility.Hidden;
                }

                if (!project.ShowTimestamp)
                {
                    // Hidden when no project is loaded, but Collapsed when the timestamp is
                    // switched off, so the layout differs between the two cases.
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public string Timestamp
        {
            get
            {
                if(project == null || !project.ShowTimestamp)
                {
                    return "";
                }

                return project.Timestamp;
            }
        }
    }
}
