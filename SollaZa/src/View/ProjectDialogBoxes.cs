/*
 * Builds localized modal message boxes for project file operations: one asks about unsaved changes
 * and returns the user's choice as UnsavedChangesResult, and three report a file error with the
 * file name filled into the text. Each public method gets a fresh ResourceManager over the
 * "SollaZa.View.StringTable" resources, reads its title, text and button labels by key, and hands
 * them to MessageBox.Show. No state is kept between calls.
 */
using SollaZa.MessageDialog;
using System;
using System.Resources;
using System.Reflection;
using System.Globalization;
namespace SollaZa.View
{
    public static class ProjectDialogBoxes
    {
        private static ResourceManager GetResourceManager()
        {
            // A new manager is built on every call, and the base name must match the embedded
            // resource name, or GetString throws MissingManifestResourceException.
            return new ResourceManager("SollaZa.View.StringTable", Assembly.GetExecutingAssembly());
        }
        /// <summary>
        /// Displays a dialog box asking users if they want to save their unsaved changes or not
        /// </summary>
        /// <param name="canSave">Are changes able to be saved? If the user cannot save, the "Save" button is disabled.</param>
        /// <returns>The user's choice in the matter</returns>
        public static UnsavedChangesResult ShowUnsavedChanges(bool canSave)
        {
            var resourceManager = GetResourceManager();
            var unsavedTitle = resourceManager.GetString("saveChangesTitle");
            var unsavedMsg = resourceManager.GetString("saveChangesText");
            var unsavedButtonText = resourceManager.GetString("saveChangesButtonText");
            // All button labels come from one resource value split on '|'. A value "A|B|C" gives
            // three labels in order, matched by position with buttonEnables.
            var buttonVals = unsavedButtonText.Split('|');
            // Only the first button depends on canSave, so when saving is impossible just that one
            // is disabled. Three flags assume the resource holds three labels.
            var buttonEnables = new bool[] { canSave, true, true };
            // Show's result is cast directly to UnsavedChangesResult, so the label order in the
            // resource has to line up with that enum's values.
            return (UnsavedChangesResult)MessageBox.Show(unsavedTitle, unsavedMsg, MessageBoxType.Warning, buttonVals, buttonEnables);
            
        }

        public static void ShowFileNotFound(string filename)
        {
            var resourceManager = GetResourceManager();
            var messageTitle = resourceManager.GetString("fileNotFoundTitle");
            var messageText = resourceManager.GetString("fileNotFoundText");
            // The text resource is a composite format string whose {0} receives the file name,
            // formatted with the current culture.
            var message = string.Format(CultureInfo.CurrentCulture, messageText, filename);
            var okButton = resourceManager.GetString("okButtonText");
            // The single button's result is ignored, because the box only informs.
            MessageBox.Show( messageTitle, message, MessageBoxType.Error, new string[] {okButton}  );
        }

        public static void ShowPermissionError(string filename)
        {
            var resourceManager = GetResourceManager();
            var messageTitle = resourceManager.GetString("filePermissionErrorTitle");
            var messageText = resourceManager.GetString("filePermissionErrorText");
            var message = string.Format(CultureInfo.CurrentCulture, messageText, filename);
            var okButton = resourceManager.GetString("okButtonText");
            MessageBox.Show(messageTitle, message, MessageBoxType.Error, new string[] { okButton });
        }

        public static void ShowFileError(string filename)
        {
            var resourceManager = GetResourceManager();
            var messageTitle = resourceManager.GetString("fileErrorTitle");
            var messageText = resourceManager.GetString("fileErrorText");
            var message = string.Format(CultureInfo.CurrentCulture, messageText, filename);
            var okButton = resourceManager.GetString("okButtonText");
            MessageBox.Show(messageTitle, message, MessageBoxType.Error, new string[] { okButton });
        }

   

    }
}
