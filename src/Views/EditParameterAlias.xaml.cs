using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using QuaveVex.Revit.XRAY.Business;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits a parameter alias. The parameter name is typed or chosen from the parameters of an
    /// element picked in the model; for the pick this dialog and the settings window are hidden,
    /// and the settings window shows itself again when the dialog has closed. The edits go to a
    /// copy, ModifiedParameterAlias; a parameter that another entry of the list already has is
    /// refused. SaveAndNew tells the caller to open the dialog again for a further entry.
    /// </summary>
    public partial class EditParameterAlias : System.Windows.Window
    {
        public ParameterAlias ModifiedParameterAlias { get; set; }
        public bool SaveAndNew { get; set; } = false;
        private UIDocument uidoc;
        private Settings owner;
        private ObservableCollection<ParameterAlias> list;

        public EditParameterAlias(ParameterAlias item, ref UIDocument uidoc, Settings owner, ObservableCollection<ParameterAlias> list)
        {
            InitializeComponent();
            ModifiedParameterAlias = new ParameterAlias()
            {
                Id = item.Id,
                Component = item.Component,
                Parameter = item.Parameter,
                Alias = item.Alias
            };
            this.uidoc = uidoc;
            this.owner = owner;
            this.list = list;
            DataContext = this;
        }

        private void PickElement_Click(object sender, RoutedEventArgs e)
        {
            owner.Hide();
            Hide();
            try
            {
                Reference reference = uidoc.Selection.PickObject(ObjectType.Element, "Select an element");
                Element element = uidoc.Document.GetElement(reference);
                List<string> names = new List<string>();
                foreach (Parameter p in element.Parameters)
                {
                    names.Add(p.Definition.Name);
                }
                cbParameter.ItemsSource = names.Distinct().OrderBy(n => n).ToList();
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException) { }
            ShowDialog();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // A new alias takes the selected category after the dialog; the list then holds that category's aliases.
            if (list.Any(x => x.Id != ModifiedParameterAlias.Id && x.Parameter == ModifiedParameterAlias.Parameter && (ModifiedParameterAlias.Component <= 0 || x.Component == ModifiedParameterAlias.Component)))
            {
                MessageBox.Show("Parameter alias for '" + ModifiedParameterAlias.Parameter + "' already exists.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
