/*
 * Script editor panel whose text box gets a context menu with a single Paste entry, plus a button
 * that pastes the clipboard into the same box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaZa.Model.Document;
using SollaZa.ViewModel;
using SollaZa.Model;

namespace SollaZa.View {
    public partial class SidebarScript : UserControl {

        public SidebarScript() {
            InitializeComponent();
            var context = new ContextMenu {
                Items = {
                    new MenuItem { Header = "Paste", Command = ApplicationCommands.Paste }
                }
            };
            scriptBox.ContextMenu = context;

            pasteButton.Click += delegate {
                scriptBox.Paste();
            };
        }
    }

}
