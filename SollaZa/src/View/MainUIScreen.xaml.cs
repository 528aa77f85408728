/*
 * Builds the main editing screen and ties it to application-wide state on the App object. The
 * MainUIScreen constructor sets the thread culture to en-US, names the program for exception
 * reports, and opens a writable per-user registry key. MainUIScreenController.GenerateMainUIScreen
 * adds a map editor tab and subscribes to App events for project changes, slide selection,
 * undo/redo, backdrop import and update checks. In response the sidebar is rebuilt for the current
 * tab, the slide list mirrors the project's maps, and the map view shows the selected map. Tab
 * state, the symbol category and the subscription to the project's map collection live in locals
 * captured by these closures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;
using SollaZa.Model;
using SollaZa.ViewModel;
using SollaZa.NewRecordingStudio.View;
using SollaZa.Updating;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Interop;
using SollaZa.NewRecordingStudio;
using LorsaRix_Common_WPF;

namespace SollaZa.View
{
    /// <summary>
    /// Interaction logic for MainUIScreen.xaml
    /// </summary>
    public partial class MainUIScreen : UserControl
    {
        /// <summary>
        /// Writable handle to HKCU\Software\SollaZa\1.0, opened in the constructor and kept open
        /// for the control's lifetime.
        /// </summary>
        private RegistryKey _registryKey;

        public MainUIScreen()
        {
            InitializeComponent();
            // Affects only the thread that constructs the screen, so its number and date
            // formatting use en-US.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            GuiException.ProgramName = "SollaZa";
            // Opens or creates HKCU\Software\SollaZa\1.0 step by step, keeping the
            // final key writable.
            // Each key opened or created on the way is closed again.
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
            using (RegistryKey sollaZa = software.CreateSubKey("SollaZa"))
            {
                // CreateSubKey makes sure the key exists; its returned handle is closed at once
                // and the key is reopened writable for keeping.
                sollaZa.CreateSubKey("1.0").Close();
                _registryKey = sollaZa.OpenSubKey("1.0", true);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }

    internal static class MainUIScreenController
    {
        /// <summary>
        /// Which sidebar page is shown; each value has one toggle button on the screen.
        /// </summary>
        private enum SidebarTabState
        {
            SlideBackground,
            ProjectSettings,
            Symbols,
            Script
        }

        public static MainUIScreen GenerateMainUIScreen()
        {
            var mainUIScreen = new MainUIScreen();

            App app = System.Windows.Application.Current as App;
            var tabState = SidebarTabState.SlideBackground;
            // The first category is the initial choice; First throws if the library has no
            // categories, and "General" replaces it further down when present.
            var selectedSymbolCategory = App.Current.SymbolLibrary.Categories.First().Key;
            // Makes sure the update link is added to the notify area at most once.
            var hasShownUpdate = false;

            var editorTab = new MapEditorTab();

            SetupEditorTabEvents(editorTab, mainUIScreen);

            // Add project editor tab as slide
            mainUIScreen.TabContent.Children.Add(editorTab);

            // Setup mediator

            Action<SidebarTabState> setTabState = (state) =>
                {
                    // Stores the state, checks the matching button, unchecks the other three, then
                    // rebuilds the sidebar. When code checks a button that was unchecked, that
                    // button's Checked handler below calls this action again with the same state.
                    tabState = state;
                    mainUIScreen.SlideBackgroundButton.IsChecked = state == SidebarTabState.SlideBackground;
                    mainUIScreen.ProjectSettingsButton.IsChecked = state == SidebarTabState.ProjectSettings;
                    mainUIScreen.SymbolsButton.IsChecked = state == SidebarTabState.Symbols;
                    mainUIScreen.ScriptButton.IsChecked = state == SidebarTabState.Script;

                    RefreshSidebarContent(state, selectedSymbolCategory, mainUIScreen.SidebarContent, mainUIScreen.TabContent);
                };

            app.mediator.Register("BackdropImported", (object a) =>
                {
                    // Switches to the background tab; the sidebar is then rebuilt a second time
                    // with the stored state.
                    setTabState(SidebarTabState.SlideBackground);
                    RefreshSidebarContent(tabState, selectedSymbolCategory, mainUIScreen.SidebarContent, mainUIScreen.TabContent);
                });


            app.CommandBuffer.UndoRedoCompleted += delegate(object a, EventArgs b)
            {
                // An undo or redo can change slide data, so the sidebar is rebuilt from the
                // current state.
                RefreshSidebarContent(tabState, selectedSymbolCategory, mainUIScreen.SidebarContent, mainUIScreen.TabContent);
            };

            app.SelectedSlideIndexChanged += delegate(object a, EventArgs b)
            {
                // A null selected index becomes -1, which clears the list selection.
                editorTab.projectView.slideList.SelectedIndex = app.SelectedSlideIndex.HasValue ? app.SelectedSlideIndex.Value : -1;
                RefreshSidebarContent(tabState, selectedSymbolCategory, mainUIScreen.SidebarContent, mainUIScreen.TabContent);
            };

            app.updateChecker.Result.Subscribe((UpdateCheckResult result) =>
                {
                    // Only an UpdateAvailable result adds a link, and only the first time;
                    // clicking it calls App.Current.Update from the RequestNavigate handler.
                    if(result.UpdateResultType == UpdateResultType.UpdateAvailable && !hasShownUpdate)
                    {
                        var link = new Hyperlink(new Run("New update available"));
                        link.NavigateUri = new Uri("http://www.vendor.example");
                        link.RequestNavigate += delegate(object a, RequestNavigateEventArgs b)
                            {
                                App.Current.Update();
                            };
                        var text = new TextBlock() { Inlines = { link } };
                        mainUIScreen.NotifyArea.Children.Add(text);
                        hasShownUpdate = true;
                    }
                });

            // Listener on the current project's Maps collection. The static ProjectChanged method
            // cannot assign this captured local, so it returns the new listener through
            // setProjectSubscription.
            IDisposable projectSubscription = null;
            Action<IDisposable> setProjectSubscription = delegate(IDisposable updatedProjectSubscription)
                {
                    projectSubscription = updatedProjectSubscription;
                };

            app.ProjectChanged += delegate(object s, ProjectChangeEventArgs e)
            {
                // Reads projectSubscription when the event fires, so the newest listener is always
                // the one passed for disposal.
                MainUIScreenController.ProjectChanged(projectSubscription, editorTab.projectView.slideList, setProjectSubscription, e);
            };

            app.ProjectChanged += delegate(object a, ProjectChangeEventArgs b)
                {
                    RefreshSidebarContent(tabState, selectedSymbolCategory, mainUIScreen.SidebarContent, mainUIScreen.TabContent);
                };

            // Runs once for the project already open, so the slide list is filled without waiting
            // for a ProjectChanged event.
            MainUIScreenController.ProjectChanged(projectSubscription, editorTab.projectView.slideList, setProjectSubscription, 
                new ProjectChangeEventArgs(app.Project, app.Project));

            mainUIScreen.RecentList.FileMru = app.FileMru;

            mainUIScreen.RecordingStudioButton.Click += delegate(object a, RoutedEventArgs b)
                {
                    StartRecordingStudio(editorTab.editMapView.mapview2);
                };

            mainUIScreen.DataContextChanged += delegate(object a, DependencyPropertyChangedEventArgs b)
                {
                    // Passes the screen's data context on to the editor tab each time it changes.
                    editorTab.DataContext = mainUIScreen.DataContext;
                };

            // Refresh Tab state at startup
            RefreshSelection(editorTab);


            // Each button's Checked handler calls setTabState; these handlers are registered
            // before the first setTabState call below.
            mainUIScreen.SlideBackgroundButton.Checked += delegate(object a, RoutedEventArgs b)
            {
                setTabState(SidebarTabState.SlideBackground);
            };

            mainUIScreen.ProjectSettingsButton.Checked += delegate(object a, RoutedEventArgs b)
            {
                setTabState(SidebarTabState.ProjectSettings);
            };

            mainUIScreen.SymbolsButton.Checked += delegate(object a, RoutedEventArgs b)
            {
                setTabState(SidebarTabState.Symbols);
            };

            mainUIScreen.ScriptButton.Checked += delegate(object a, RoutedEventArgs b)
            {
                setTabState(SidebarTabState.Script);
            };

            // Prefers "General" when it exists; the closures capture the variable, so the Symbols
            // page uses the updated value.
            if (App.Current.SymbolLibrary.Categories.ContainsKey("General"))
            {
                selectedSymbolCategory = "General";
            }

            // Shows the background page first and checks its button.
            setTabState(SidebarTabState.SlideBackground);

            Action refreshSidebarEnabled = delegate
                {
                    // The sidebar is disabled and hidden, but keeps its space, while no map is
                    // selected.
                    var isEnabled = App.Current.GetSelectedMap() == null ? false : true;
                    mainUIScreen.SidebarContent.IsEnabled = isEnabled;
                    mainUIScreen.SidebarContent.Visibility = isEnabled ? Visibility.Visible : Visibility.Hidden;
                };
            app.ProjectChanged += (a, b) => refreshSidebarEnabled();
            app.SelectedSlideIndexChanged += (a, b) => refreshSidebarEnabled();
            refreshSidebarEnabled();

            return mainUIScreen;
        }

        private static void RefreshSidebarContent(SidebarTabState currentState, string selectedSymbolCategory, Grid sidebarContent, Grid tabContent)
        {
            // Each call discards the old page and builds a new one, so nothing on a page outlives
            // a refresh.
            sidebarContent.Children.Clear();
            switch (currentState)
            {
                case SidebarTabState.SlideBackground:
                    sidebarContent.Children.Add(SidebarFunctions.SetupSidebarBackgroundPicker());
                    break;
                case SidebarTabState.ProjectSettings:
                    sidebarContent.Children.Add(SidebarFunctions.SetupSidebarProjectSettings());
                    break;
                case SidebarTabState.Symbols:
                    sidebarContent.Children.Add(SidebarFunctions.SetupSidebarSymbols(selectedSymbolCategory, tabContent));
                    break;
                case SidebarTabState.Script:
                    sidebarContent.Children.Add(SidebarFunctions.SetupSidebarScript());
                    break;
            }
        }

        /// <summary>
        /// Stops the current map view model's animation for the duration of RecordingStudioMain.Run
        /// and restarts it afterwards; a data context that is not a MapViewModel makes the cast
        /// throw.
        /// </summary>
        private static void StartRecordingStudio(MapViewControl mapView)
        {
            MapViewModel mapViewModel = null;
            if (mapView.DataContext != null)
            {
                mapViewModel = (MapViewModel)(mapView.DataContext);
            }
            mapViewModel?.StopAnimating();
            RecordingStudioMain.Run(App.Current.MainWindow, App.Current.Project);
            mapViewModel?.StartAnimating();
        }

        private static void DeleteSlide(object dataContext)
        {
            // Does nothing unless the data context is a MainWindowViewModel whose DeleteCommand
            // can run.
            if (dataContext != null && dataContext is MainWindowViewModel)
            {
                var dataContextViewModel = dataContext as MainWindowViewModel;
                if (dataContextViewModel.DeleteCommand.CanExecute(null))
                {
                    dataContextViewModel.DeleteCommand.Execute(null);
                }
            }
        }

        private static void RefreshSelection(MapEditorTab editorTab)
        {
            var app = System.Windows.Application.Current as App;
            // A list index of -1 becomes a null selected index.
            app.SelectedSlideIndex = (editorTab.projectView.slideList.SelectedIndex == -1) ? null as int? : editorTab.projectView.slideList.SelectedIndex;

            if (app.GetSelectedMap() != null)
            {
                // The old view model's animation is stopped before it is replaced, and a new view
                // model is built for each selection; with no selected map, the view keeps its old
                // view model.
                if (editorTab.editMapView.mapview2.DataContext != null)
                {
                    (editorTab.editMapView.mapview2.DataContext as MapViewModel).StopAnimating();
                }

                var viewmodel = new MapViewModel(app.GetSelectedMap(), app.mediator);
                viewmodel.StartAnimating();
                editorTab.editMapView.mapview2.DataContext = viewmodel;
            }
        }

        private static void SetupEditorTabEvents(MapEditorTab editorTab, MainUIScreen uiScreen)
        {
            var app = System.Windows.Application.Current as App;
            // The remove button and the Delete and Backspace keys go through DeleteSlide, while
            // the context menu applies a RemoveMapCommand through the command buffer.
            editorTab.removeSlideButton.Click += delegate(object a, RoutedEventArgs b)
            {
                MainUIScreenController.DeleteSlide(uiScreen.DataContext);
            };

            editorTab.projectView.slideList.SelectionChanged += delegate(object a, SelectionChangedEventArgs b)
            {
                RefreshSelection(editorTab);
            };

            editorTab.projectView.deleteSlideMenu.Click += delegate(object a, RoutedEventArgs b)
            {
                // The context menu removes a map only while a slide is selected.
                if (app.SelectedSlideIndex.HasValue)
                {
                    app.CommandBuffer.Apply(new SollaZa.Model.Commands.RemoveMapCommand(app.Project, app.GetSelectedMap()));
                }
            };

            editorTab.projectView.PreviewKeyDown += delegate(object s, KeyEventArgs e)
            {
                if (e.Key == Key.Delete || e.Key == Key.Back)
                {
                    MainUIScreenController.DeleteSlide(uiScreen.DataContext);
                }
            };
        }

        private static void ProjectChanged(IDisposable projectSubscription, ListView slideList, Action<IDisposable> projectSubscriptionSet, ProjectChangeEventArgs e)
        {
            if (projectSubscription != null)
            {
                // The previous project's collection listener is disposed first, so old maps stop
                // refreshing the list.
                projectSubscription.Dispose();
                projectSubscription = null;
            }

            // With no new project, no listener is made and projectSubscriptionSet is not called.
            if (e.NewProject == null)
            {
                return;
            }

            var composite = CompositeDisposable.Empty;

            // Rebuilds every slide view model on each collection change, marking the one whose
            // index equals the selected slide. Listed before the refresh clears the list, which
            // clears the selection.
            Action refreshList = delegate
                {
                    var viewmodels = e.NewProject.Maps.Select((x, index) => 
                        new NewRecordingStudio.Tuple<int, MapViewModel, bool>(x.Id, new MapViewModel(x, App.Current.mediator), index == App.Current.SelectedSlideIndex)).ToList();

                        NewRecordingStudio.View.ListSync.FullRefreshState(slideList, viewmodels);
                };

            // The list is rebuilt in full on every change to the new project's Maps collection.
            composite += NewRecordingStudio.View.EventListener.Listen(e.NewProject.Maps, "CollectionChanged", new System.Collections.Specialized.NotifyCollectionChangedEventHandler(delegate(object a, System.Collections.Specialized.NotifyCollectionChangedEventArgs b)
            {
                refreshList();
            }));

            // Fills the list once at once, before any collection change.
            refreshList();

            // Selects the first slide when nothing is selected and the project has at least one
            // map.
            if (!App.Current.SelectedSlideIndex.HasValue && e.NewProject.Maps.Any())
            {
                App.Current.SelectedSlideIndex = 0;
            }

            // Hands the listener back to the captured variable so the next project change disposes
            // it.
            projectSubscriptionSet(composite);
        }
    }
}
