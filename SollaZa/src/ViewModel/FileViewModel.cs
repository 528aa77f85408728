using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Resources;
using System.Reflection;
using SollaZa.PDFImport;
using SollaZa.MVVMLib;
using SollaZa.View;

namespace SollaZa.ViewModel
{
    /// <summary>
    /// View model behind the File menu. Every verb that would discard the current layout (New,
    /// Open, Open Recent, Close) first goes through PromptForSaveIfNeeded and does nothing if it
    /// returns false.
    /// </summary>
    public class FileViewModel : ViewModelBase
    {
        private ResourceManager resourceManager;
        private OpenFileDialog ofd;
        private SaveFileDialog sfd;

        private RelayCommand importPDFCommand;
        public ICommand ImportPDFCommand
        {
            get
            {
                if (importPDFCommand == null)
                {
                    importPDFCommand = new RelayCommand(
                    a =>
                    {
                        PDFRendering.ImportPDF();
                    },
                    x => true);
                }
                return importPDFCommand;
            }
        }

        private RelayCommand openRecentCommand;
        public ICommand OpenRecentCommand
        {
            get
            {
                if (openRecentCommand == null)
                {
                    openRecentCommand = new RelayCommand(
                    param =>
                    {
                        OpenRecent(param);
                    },
                    param => true);
                }
                return openRecentCommand;
            }
        }

        private RelayCommand closingCommand;
        public ICommand ClosingCommand
        {
            get
            {
                if (closingCommand == null)
                {
                    closingCommand = new RelayCommand(
                    param =>
                    {
                        Closing(param);
                    },
                    x => true);
                }
                return closingCommand;
            }
        }
        
        public FileViewModel(CommandBindingCollection commandBindings) : base()
        {
            // Load the string table used for the dialog text.
            resourceManager = new ResourceManager("SollaZa.View.StringTable", Assembly.GetExecutingAssembly());

            // Create an OpenFileDialog for the Open verb, and set it up for single selection of a file.
            ofd = new OpenFileDialog();
            // One file only, because a single layout is loaded at a time and SafeLoad takes one
            // name.
            ofd.Multiselect = false;
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The filter string is built from the string table, so the resource manager must be
            // created before this line.
            ofd.Filter = GetFilter();
            ofd.FilterIndex = 1;

            // Create a Save File Dialog for the Save As verb
            InitSaveDialog();
            
            // Create a command binding for New
            CommandBindingHelper.CreateBinding<object>(
                ApplicationCommands.New, typeof(MainWindowViewModel), commandBindings,
                a =>
                {
                    New();
                },
                param => true
            );

            // Create a command binding for Open
            CommandBindingHelper.CreateBinding<object>(
                ApplicationCommands.Open, typeof(MainWindowViewModel), commandBindings,
                a =>
                {
                    Open();
                },
                param => true
            );

            // Create a command binding for Save
            CommandBindingHelper.CreateBinding<object>(
                ApplicationCommands.Save, typeof(MainWindowViewModel), commandBindings, 
                a =>
                {
                    // Save is disabled by CanSave unless the program is registered as the full
                    // version, and Save As has the same guard.
                    DoSave();
                },
                param=> CanSave()
            );

            // Create a command binding for SaveAs
            CommandBindingHelper.CreateBinding<object>(
                ApplicationCommands.SaveAs, typeof(MainWindowViewModel), commandBindings,
                a =>
                {
                    SaveAs();
                },
                param=> CanSave()
            );

            // Create a command binding for ImportPDF
            CommandBindingHelper.CreateBinding<object>(
                ImportPDFCommand, typeof(MainWindowViewModel), commandBindings,
                a =>
                {
                    PDFRendering.ImportPDF();
                },
                param => true
            );

            // Create a command binding for Close
            CommandBindingHelper.CreateBinding<object>(
                ApplicationCommands.Close, typeof(MainWindowViewModel), commandBindings,
                param =>
                {
                    // The Close verb passes its parameter straight through, and Closing only
                    // cancels when that parameter is a CancelEventArgs.
                    Closing(param);
                },
                param => true
            );
        }

        /// <summary>
        /// Updates a save dialog with the correct filters and resets the filename to "".
        /// </summary>
        private void InitSaveDialog()
        {
            // A new dialog is created instead of clearing the old one, so the file name chosen for
            // the previous project does not show up as the default for a new one.
            sfd = new SaveFileDialog();
            sfd.AddExtension = true;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            sfd.Filter = GetFilter();
            sfd.FilterIndex = 1;
        }

        /// <summary>
        /// Get the file dialog filter.
        /// </summary>
        /// <returns>The filter as a string.</returns>
        private string GetFilter()
        {
            // The pattern follows the description after a pipe, for example "Project
            // files|*.ksicp", which the dialog shows as one entry.
            return resourceManager.GetString("fileTypeDescription") + "|*.ksicp";
        }

        /// <summary>
        /// Determines if we can save. You can only save when you are in the full version of the program.
        /// </summary>
        private bool CanSave()
        {
            // The registration state is read on every call, so registering while the program is
            // running enables Save without a restart.
            return ((App)App.Current).RegistrationState.RegistrationMode == Registration.RegistrationMode.Full;
        }

        /// <summary>
        /// Asks the user if they want to save the layout if they have something unsaved.
        /// If they didn't save the layout, create a new one from scratch.
        /// Also handles resetting the current filename, undo stack titles, etc.
        /// </summary>
        private void New()
        {
            if (PromptForSaveIfNeeded())
            {
                App.Current.New();
                // This comes after the application has reset, so the next Save As starts with an
                // empty file name.
                InitSaveDialog();
            }
        }

        /// <summary>
        /// Asks the user if they want to save the layout if they have something unsaved.
        /// If they do, or the layout didn't need saving, show the open dialog for the user to pick a layout to load.
        /// </summary>
        private void Open()
        {
            // The prompt runs first, so the open dialog appears only once unsaved work is dealt
            // with, and a cancelled save prompt never shows it.
            if (PromptForSaveIfNeeded() && ofd.ShowDialog() == true)
            {
                SafeLoad(ofd.FileName);
            }
        }

        /// <summary>
        /// Shows the Save As dialog, allowing the user to save the layout to a new file.
        /// </summary>
        private void SaveAs()
        {
            if (sfd.ShowDialog() == true)
            {
                SafeSave(sfd.FileName);
            }
        }

        private void OpenRecent(object param)
        {
            OpenRecentEventArgs args = param as OpenRecentEventArgs;
            // The recent file is looked up by index before the save prompt, whose save moves the
            // saved file to the top of the list. If the load fails, the entry is dropped from the
            // list so a missing or broken file is not offered again.
            string fileName = App.Current.FileMru[args.Index];
            if (PromptForSaveIfNeeded() && !SafeLoad(fileName))
            {
                App.Current.FileMru.Remove(fileName);
            }
        }

        private void Closing(object param)
        {
            // A cancelled save prompt both keeps the window open and skips Shutdown, so unsaved
            // work is never lost on close.
            bool shouldCancel = !PromptForSaveIfNeeded();
            if (param is System.ComponentModel.CancelEventArgs)
            {
                (param as System.ComponentModel.CancelEventArgs).Cancel = shouldCancel;
            }
            if (!shouldCancel)
            {
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// Save to the last used filename, or prompt for a new one if this is a prev. unsaved document.
        /// </summary>
        /// <returns>Whether or not the user saved.</returns>
        public bool DoSave()
        {
            // A layout that has a file name is saved straight to it with no dialog.
            if (App.Current.FileName != null)
            {
                // False is returned when SafeSave hit an error and showed a message, so the
                // pending New, Open or Close stops.
                return SafeSave(App.Current.FileName);
            }
            else
            {
                if (sfd.ShowDialog() == true)
                {
                    return SafeSave(sfd.FileName);
                }
                else
                {
                    // Cancelling the save dialog returns false, so the caller in
                    // PromptForSaveIfNeeded stops the pending New, Open or Close.
                    return false;
                }
            }
        }

        /// <summary>
        /// Displays the unsaved changes dialog if needed.
        /// </summary>
        /// <returns>whether or not to continue and do the unsaved action.</returns>
        private bool PromptForSaveIfNeeded()
        {
            if (App.Current.Unsaved)
            {
                bool canCancel = true;
                // The three cases map to proceed-after-save, abort, and proceed-without-save. Any
                // other result falls through and is treated as proceed.
                switch (ProjectDialogBoxes.ShowUnsavedChanges(canCancel))
                {
                    case UnsavedChangesResult.Save:
                        return DoSave();
                    case UnsavedChangesResult.Cancel:
                        return false;
                    case UnsavedChangesResult.DontSave:
                        return true;
                    default:
                        break;
                }
            }
            return true;
        }


        /// <summary>
        /// Loads a layout file. If there are any errors loading it, then it will show the appropriate error message.
        /// </summary>
        public static bool SafeLoad(string filename)
        {
            // Each known load failure shows its own dialog and returns false instead of throwing,
            // so callers such as OpenRecent can react to the result. Any other exception type
            // still propagates.
            try
            {
                App.Current.Load(filename);
                return true;
            }
            catch (FormatException)
            {
                ProjectDialogBoxes.ShowFileError(filename);
            }
            catch (System.IO.FileNotFoundException)
            {
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (UnauthorizedAccessException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (System.Security.SecurityException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (System.IO.IOException)
            {
                ProjectDialogBoxes.ShowFileError(filename);
            }
            return false;
        }
        /// <summary>
        /// This is the same error mapping as SafeLoad, except that a FormatException cannot occur
        /// when writing.
        /// </summary>
        private bool SafeSave(string filename)
        {
            try
            {
                App.Current.Save(filename);
                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                ProjectDialogBoxes.ShowFileNotFound(filename);
            }
            catch (UnauthorizedAccessException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (System.Security.SecurityException)
            {
                ProjectDialogBoxes.ShowPermissionError(filename);
            }
            catch (System.IO.IOException)
            {
                ProjectDialogBoxes.ShowFileError(filename);
            }
            return false;
        }

    }
}
