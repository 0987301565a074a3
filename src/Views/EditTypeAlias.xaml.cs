using QuaveVex.Revit.XRAY.Business;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits the alias of a type. The edits go to a copy, ModifiedTypeAlias; a Type that another entry of the list
    /// already has is refused. SaveAndNew tells the caller to open the dialog again for a further
    /// entry.
    /// </summary>
    public partial class EditTypeAlias : Window
    {
        public TypeAlias ModifiedTypeAlias { get; set; }
        public bool SaveAndNew { get; set; } = false;
        private ObservableCollection<TypeAlias> list;

        public EditTypeAlias(TypeAlias item, ObservableCollection<TypeAlias> list)
        {
            InitializeComponent();
            ModifiedTypeAlias = new TypeAlias()
            {
                Id = item.Id,
                Component = item.Component,
                Type = item.Type,
                Alias = item.Alias
            };
            this.list = list;
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // A new alias takes the selected category after the dialog; the list then holds that category's aliases.
            if (list.Any(x => x.Id != ModifiedTypeAlias.Id && x.Type == ModifiedTypeAlias.Type && (ModifiedTypeAlias.Component <= 0 || x.Component == ModifiedTypeAlias.Component)))
            {
                MessageBox.Show("Type alias for '" + ModifiedTypeAlias.Type + "' already exists.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            DialogResult = true;
        }

        private void SaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            SaveAndNew = true;
            OK_Click(sender, e);
        }
    }
}
