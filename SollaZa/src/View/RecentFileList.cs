using SollaZa.MVVMLib;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Input;
using System;

namespace SollaZa.View
{
    /// <summary>
    /// Menu item whose child items mirror an MruList and are rebuilt from scratch on every
    /// ListChanged.
    /// </summary>
    public class RecentFileList : MenuItem
    {

        /// <summary>
        /// MRU file list to source data from.
        /// </summary>
        private MruList<string> fileMru;
        private ICommand submenuCommand;

        /// <summary>
        /// File list to load recent entries from.
        /// </summary>
        public MruList<string> FileMru
        {
            get
            {
                return fileMru;
            }

            // Unhooking from the old list first stops a replaced list from still rebuilding this
            // menu.
            set
            {
                // Cleanup old notifications
                if (fileMru != null)
                {
                    fileMru.ListChanged -= fileMru_ListChanged;
                }

                fileMru = value;

                if (fileMru != null)
                {
                    fileMru.ListChanged += fileMru_ListChanged;
                }

                // Assigning a list raises no ListChanged, so the items are rebuilt here directly.
                // A null list leaves the disabled placeholder.
                fileMru_ListChanged(this, null);

            }
        }
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RecentFileList()
        {
            // Default to not enabled, until Document list is loaded
            IsEnabled = false;

            // Manually load the list to create the initial item
            fileMru_ListChanged(this, null);

            // One command is shared by every entry. It forwards to this menu's own Command when
            // run, so Command can be set after the items exist. While Command is null, a click
            // does nothing.
            submenuCommand = new RelayCommand((arg) => {

                if (this.Command != null)
                {
                    Command.Execute(arg);
                }

            });
        }


        /// <summary>
        /// Notification for when the MRU source data has changed.
        /// </summary>
        private void fileMru_ListChanged(object sender, EventArgs e)
        {

            // Clear all existing source links
            this.Items.Clear();

            // Check for empty MRU list
            if (((fileMru == null) || (fileMru.Count == 0)))
            {
                // Create an in-active menu for 'Empty'
                var blankMenu = new MenuItem();
                // The placeholder has no header. It is disabled only because this parent menu is
                // disabled.
                this.Items.Add(blankMenu);

                this.IsEnabled = false;
            }
            else
            {
                // Create a new menu for each recent document
                for (int i = 0; i < fileMru.Count; i++)
                {
                    // Number the entries starting at one
                    string name = (i + 1).ToString(CultureInfo.CurrentCulture);
                    string path = fileMru[i];

                    // Create submenu item
                    MenuItem subMenu = new MenuItem();
                    subMenu.Header = name + " " + path;
                    subMenu.Command = submenuCommand;
                    // The parameter carries the zero-based position, while the header counts from
                    // one. The third entry shows "3 path" but carries index 2.
                    subMenu.CommandParameter = new OpenRecentEventArgs(i);

                    this.Items.Add(subMenu);

                    this.IsEnabled = true;
                }
            }
        }
    }

}
