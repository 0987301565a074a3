using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.Business;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits a level alias: the level name (picked from the model's levels or typed) and its
    /// alias. The edits go to a copy, ModifiedLevelAlias; a level that already has another alias
    /// in the list is refused.
    /// </summary>
    public partial class EditLevelAlias : System.Windows.Window
    {
        public LevelAlias ModifiedLevelAlias { get; set; }
        public List<string> LevelNames { get; set; }
        private ObservableCollection<LevelAlias> levelAliases;

        public EditLevelAlias(LevelAlias levelAlias, Document doc, ObservableCollection<LevelAlias> levelAliases)
        {
            InitializeComponent();
            ModifiedLevelAlias = new LevelAlias()
            {
                Id = levelAlias.Id,
                Name = levelAlias.Name,
                Alias = levelAlias.Alias
            };
            this.levelAliases = levelAliases;
            LevelNames = new FilteredElementCollector(doc).OfClass(typeof(Level)).Select(l => l.Name).OrderBy(n => n).ToList();
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (levelAliases.Any(la => la.Id != ModifiedLevelAlias.Id && la.Name == ModifiedLevelAlias.Name))
            {
                MessageBox.Show("Level '" + ModifiedLevelAlias.Name + "' already has an alias.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            DialogResult = true;
        }
    }
}
