using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using SollaZa.Model;
using SollaZa.Model.Commands;
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using SollaZa.Registration;
using SollaZa.Updating;
using SollaZa.View;
using SollaZa.ViewModel;

namespace SollaZa
{
    /// <summary>
    /// The application: it starts the program and holds the current project, its undo buffer,
    /// the libraries and the registration state that the views and view models share.
    /// </summary>
    public partial class App : Application
    {
        public static readonly Guid AppGuid = new Guid("f884dccd-30f3-4471-889d-cd1dbfdfb747");
        public static readonly Uri BuyURI = new Uri("http://www.vendor.example/buy");

        // The product name the update service knows this program by.
        private const string UpdateAppId = "SollaZa";
        private static readonly TimeSpan TrialTime = TimeSpan.FromDays(30);
        private static readonly string[] KeyBlacklist = new string[0];
        private const int RecentFileCount = 10;
        private const string SettingsKey = @"Software\SollaZa\1.0";
        private const string RecentFilesValue = "RecentFiles";
        // Slides are 4:3, the aspect their backdrops are shown and recorded at.
        private const double ProjectAspectRatio = 4.0 / 3.0;

        public Mediator mediator;
        public MainWindowViewModel viewModel;
        public UpdateChecker updateChecker;
        public bool enablePhotoBooth;

        private int? selectedSlideIndex;

        public static new App Current
        {
            get { return (App)Application.Current; }
        }

        public RegistrationState RegistrationState { get; private set; }
        public MapLibrary MapLibrary { get; private set; }
        public SymbolLibrary SymbolLibrary { get; private set; }
        public Project Project { get; private set; }
        public CommandBuffer CommandBuffer { get; private set; }
        public MruList<string> FileMru { get; private set; }

        /// <summary>
        /// The file the project was last loaded from or saved to; null for a new project.
        /// </summary>
        public string FileName { get; private set; }
        public bool Unsaved { get; private set; }

        public event EventHandler<ProjectChangeEventArgs> ProjectChanged;
        public event EventHandler SelectedSlideIndexChanged;

        public int? SelectedSlideIndex
        {
            get { return selectedSlideIndex; }
            set
            {
                if (selectedSlideIndex == value)
                {
                    return;
                }
                selectedSlideIndex = value;
                if (SelectedSlideIndexChanged != null)
                {
                    SelectedSlideIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        private static string RegistrationFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SollaZa", "Registration.xml"); }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            enablePhotoBooth = SollaZa.Properties.Settings.Default.EnablePhotoBooth;

            RegistrationState = RegistrationSerializer.Load(RegistrationFile, TrialTime, AppGuid, KeyBlacklist);
            RegistrationState.RegistrationModeChanged += RegistrationState_RegistrationModeChanged;

            FileMru = new MruList<string>(RecentFileCount, LoadRecentFiles());
            FileMru.ListChanged += (sender, args) => SaveRecentFiles();

            updateChecker = new UpdateChecker(UpdateAppId, Dispatcher);

            // The loading screen is drawn before the libraries load: the rest of the start runs
            // once the dispatcher has rendered it.
            var loadingWindow = new Window
            {
                Title = "SollaZa",
                Content = new LoadingScreen(),
                Width = 400,
                Height = 300,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            loadingWindow.Show();

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => Start(loadingWindow)));
        }

        private void Start(Window loadingWindow)
        {
            MapLibrary = new MapLibrary();
            SymbolLibrary = new SymbolLibrary();
            Project = new Project();
            SymbolLibrary.Project = Project;
            Project.TemperatureScaleChanged += ProjectEdited;
            // A slide reorder is written to the slide list outside the command buffer.
            Project.Maps.CollectionChanged += ProjectEdited;
            CommandBuffer = new CommandBuffer();
            CommandBuffer.Changed += ProjectEdited;
            mediator = new Mediator();
            viewModel = new MainWindowViewModel(this, mediator);
            // The project settings are written to the project outside the command buffer; their
            // messages mark it edited. Registered after the view model, whose start sends them too.
            foreach (string message in new[] { "TimestampChanged", "NewsTickerChanged", "WatermarkChanged" })
            {
                mediator.Register(message, a => ProjectEdited(this, EventArgs.Empty));
            }

            var mainWindow = new MainWindow(viewModel);
            MainWindow = mainWindow;
            mainWindow.Show();
            loadingWindow.Close();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (updateChecker != null)
            {
                updateChecker.Abort();
            }
            base.OnExit(e);
        }

        private void RegistrationState_RegistrationModeChanged(object sender, EventArgs e)
        {
            RegistrationSerializer.Save(RegistrationFile, RegistrationState);
            // Save and Register follow the registration mode.
            CommandManager.InvalidateRequerySuggested();
        }

        public Map GetSelectedMap()
        {
            if (Project == null || !SelectedSlideIndex.HasValue || SelectedSlideIndex.Value < 0 || SelectedSlideIndex.Value >= Project.Maps.Count)
            {
                return null;
            }
            return Project.Maps[SelectedSlideIndex.Value];
        }

        public double GetProjectAspectRatio()
        {
            return ProjectAspectRatio;
        }

        public void New()
        {
            SetProject(new Project(), null);
        }

        /// <summary>
        /// Throws what FileViewModel.SafeLoad reports: FormatException for a file that is not a
        /// project of this version, and the IO and access exceptions of reading it.
        /// </summary>
        public void Load(string fileName)
        {
            Project project = ProjectFile.Load(fileName, MapLibrary, SymbolLibrary);
            string fullName = Path.GetFullPath(fileName);
            SetProject(project, fullName);
            FileMru.Add(fullName);
        }

        public void Save(string fileName)
        {
            ProjectFile.Save(Project, fileName, MapLibrary);
            FileName = Path.GetFullPath(fileName);
            Unsaved = false;
            FileMru.Add(FileName);
        }

        private void SetProject(Project project, string fileName)
        {
            Project oldProject = Project;
            oldProject.TemperatureScaleChanged -= ProjectEdited;
            oldProject.Maps.CollectionChanged -= ProjectEdited;
            Project = project;
            SymbolLibrary.Project = project;
            FileName = fileName;
            CommandBuffer.Clear();
            if (ProjectChanged != null)
            {
                ProjectChanged(this, new ProjectChangeEventArgs(oldProject, project));
            }
            project.TemperatureScaleChanged += ProjectEdited;
            project.Maps.CollectionChanged += ProjectEdited;
            Unsaved = false;
        }

        private void ProjectEdited(object sender, EventArgs e)
        {
            Unsaved = true;
        }

        /// <summary>
        /// Tells the result of the update check, waiting for it if the check is still running,
        /// and opens the download page when the user asks.
        /// </summary>
        public void Update()
        {
            updateChecker.Result
                .Where(result => result.UpdateResultType != UpdateResultType.Waiting)
                .Take(1)
                .Subscribe(ShowUpdateResult);
        }

        private void ShowUpdateResult(UpdateCheckResult result)
        {
            const string title = "SollaZa";
            switch (result.UpdateResultType)
            {
                case UpdateResultType.UpdateAvailable:
                    if (System.Windows.MessageBox.Show(MainWindow, UpdateResources.updateAvailable, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Process.Start(result.DownloadUrl);
                    }
                    break;
                case UpdateResultType.UpdateNotFound:
                    System.Windows.MessageBox.Show(MainWindow, UpdateResources.updateNotFound, title, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case UpdateResultType.ConnectionError:
                    System.Windows.MessageBox.Show(MainWindow, UpdateResources.connectionError, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }
        }

        private static string[] LoadRecentFiles()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                return (key == null ? null : key.GetValue(RecentFilesValue) as string[]) ?? new string[0];
            }
        }

        private void SaveRecentFiles()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue(RecentFilesValue, FileMru.ToArray(), RegistryValueKind.MultiString);
            }
        }
    }
}
