using System.ComponentModel;
using System.Windows;
using SollaZa.ViewModel;

namespace SollaZa.View
{
    /// <summary>
    /// The main window: the File, Edit and Help menus over the main UI screen, with
    /// MainWindowViewModel as DataContext and its command bindings.
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindowViewModel viewModel;

        public MainWindow(MainWindowViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
            CommandBindings.AddRange(viewModel.CommandBindings);
            recentFileList.FileMru = App.Current.FileMru;
            screenHost.Content = MainUIScreenController.GenerateMainUIScreen();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.HelpViewModel.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Any close of the window (its close box, File > Close) asks about unsaved changes here;
        /// the command cancels the close when the user cancels.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            viewModel.FileViewModel.ClosingCommand.Execute(e);
        }

        private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
