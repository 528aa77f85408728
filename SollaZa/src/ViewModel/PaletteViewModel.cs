/*
 * Supplies the symbol palette: the library's category names sorted alphabetically, the selected
 * category, and the symbols in that category. Setting SelectedCategory rebuilds the Symbols
 * collection in place. A temperature scale change on the current project rebuilds it too, and the
 * constructor hooks that event up through App.ProjectChanged.
 */
using SollaZa.Model.Document;
using SollaZa.MVVMLib;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SollaZa.ViewModel
{
    public class PaletteViewModel : ViewModelBase
    {
        private App app;
        string[] categories;
        string selectedCategory;
        ObservableCollection<Symbol> symbols = new ObservableCollection<Symbol>();

        public PaletteViewModel(App app)
        {
            this.app = app;

            categories = app.SymbolLibrary.Categories.Keys.ToArray();
            Array.Sort(categories);

            // The first sorted category is picked as a fallback and then replaced by "General"
            // when that name exists; with no categories SelectedCategory stays null and the
            // palette is empty.
            if (categories.Length > 0)
            {
                SelectedCategory = categories[0];
            }

            if (categories.Contains("General"))
            {
                SelectedCategory = "General";
            }

            app.ProjectChanged += app_ProjectChanged;
            // Called once by hand so the project that is already open gets hooked up; a null old
            // project means nothing is unsubscribed.
            app_ProjectChanged(this, new ProjectChangeEventArgs(null, app.Project));
        }

        void app_ProjectChanged(object sender, ProjectChangeEventArgs e)
        {
            if (e.OldProject != null)
            {
                e.OldProject.TemperatureScaleChanged -= NewProject_TemperatureScaleChanged;
            }

            if (e.NewProject != null)
            {
                e.NewProject.TemperatureScaleChanged += NewProject_TemperatureScaleChanged;
            }
        }

        private void NewProject_TemperatureScaleChanged(object sender, EventArgs e)
        {
            RefreshSymbols();
        }

        public string[] Categories
        {
            get
            {
                return categories;
            }
        }

        public string SelectedCategory
        {
            get
            {
                return selectedCategory;
            }
            set
            {
                selectedCategory = value;
                RefreshSymbols();
                OnPropertyChanged("SelectedCategory");
            }
        }

        public ObservableCollection<Symbol> Symbols
        {
            get
            {
                return symbols;
            }
        }


        private void RefreshSymbols()
        {
            // Clearing and refilling the same ObservableCollection keeps existing bindings
            // attached instead of swapping the instance.
            symbols.Clear();

            if (selectedCategory == null)
            {
                return;
            }

            foreach (Symbol symbol in app.SymbolLibrary.Categories[selectedCategory].Symbols)
            {
                symbols.Add(symbol);
            }
        }
    }
}
