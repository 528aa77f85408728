/*
 * Exposes the Help menu actions as commands for the view: an About dialog showing the assembly
 * version, an update check handed to the application, the PDF manual opened from the application
 * folder, and a registration window. Each command is created lazily on its first get and then
 * reused. The registration mode held by the application is read both to enable the Register
 * command and to decide whether the registration window opens by itself when the view loads.
 */
using SollaZa.Registration;
using SollaZa.View;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using SollaZa.MVVMLib;

namespace SollaZa.ViewModel
{
    public class HelpViewModel : ViewModelBase
    {
        private RelayCommand aboutCommand;
        public ICommand AboutCommand
        {
            get
            {
                // The command is built on the first read only, so every later binding gets this
                // same instance.
                if (aboutCommand == null)
                {
                    aboutCommand = new RelayCommand(
                    a =>
                    {
                            About();
                    },
                    x => true);
                }
                return aboutCommand;
            }
        }

        private RelayCommand updateCommand;
        public ICommand UpdateCommand
        {
            get
            {
                if (updateCommand == null)
                {
                    updateCommand = new RelayCommand(
                    a =>
                    {
                        App.Current.Update();
                    },
                    param => true);
                }
                return updateCommand;
            }
        }

        private RelayCommand viewManualCommand;
        public ICommand ViewManualCommand
        {
            get
            {
                if (viewManualCommand == null)
                {
                    viewManualCommand = new RelayCommand(
                    a =>
                    {
                        ViewManual();
                    },
                    x => true);
                }
                return viewManualCommand;
            }
        }

        private RelayCommand registerCommand;
        public ICommand RegisterCommand
        {
            get
            {
                if (registerCommand == null)
                {
                    // Unlike the other commands, this one has a real CanExecute: Register is
                    // enabled only while the registration mode is anything other than Full.
                    registerCommand = new RelayCommand(
                    a => 
                    {
                        Register();
                    },
                    x => !IsFullVersion());
                }
                return registerCommand;
            }
        }

        private RelayCommand loadedCommand;
        public ICommand LoadedCommand
        {
            get
            {
                if (loadedCommand == null)
                {
                    loadedCommand = new RelayCommand(
                    a => 
                    {
                        Loaded();
                    },
                    x => true);
                }
                return loadedCommand;
            }
        }

        public void About()
        {
            Assembly assem = Assembly.GetExecutingAssembly();

            AboutDialog aboutDialog = new AboutDialog();
            // The Close button's handler closes the dialog, which ends the modal ShowDialog call
            // below.
            aboutDialog.CloseButton.Click += (a, b) => { aboutDialog.Close(); };

            aboutDialog.versionTextBlock.Text = ("Version " + assem.GetName().Version.ToString());
            // Owning the dialog by the main window keeps it in front of that window while it is
            // shown.
            aboutDialog.Owner = App.Current.MainWindow;
            aboutDialog.ShowDialog();
        }


        private void ViewManual()
        {
            // This opens the manual with the shell's associated viewer, from the application
            // folder.
            string manual = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Manual.pdf");
            try
            {
                // A Win32Exception, thrown when the file is absent or no viewer is associated with
                // it, is reported as a missing file.
                Process.Start(manual);
            }
            catch (Win32Exception)
            {
                ProjectDialogBoxes.ShowFileNotFound(manual);
            }
        }

        private bool IsFullVersion()
        {
            return ((App)(App.Current)).RegistrationState.RegistrationMode == RegistrationMode.Full;
        }

        private void Register()
        {
            ShowRegisterWindow();
        }

        /// <summary>
        /// On load the registration window opens by itself whenever the program is not in Full
        /// mode; in Full mode nothing happens.
        /// </summary>
        private void Loaded()
        {
            if (!IsFullVersion())
            {
                ShowRegisterWindow();
            }
        }

        private void ShowRegisterWindow()
        {
            // Both the Register command and the load check use this method, and ShowDialog blocks
            // until the window is closed.
            RegistrationWindow window = new RegistrationWindow();
            window.Owner = Application.Current.MainWindow;
            window.AppGuid = App.AppGuid;
            window.RegistrationState = ((App)Application.Current).RegistrationState;
            window.ShowDialog();
        }

    }
}
