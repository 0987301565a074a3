using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.Business;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Lists one row per instance parameter name of the given elements, with the alias to give
    /// it. A parameter that already has an alias in the list starts from a copy of it (same Id),
    /// so the caller saves it; the others are new (Id -1) and get created.
    /// </summary>
    public partial class CreateBulkParameterAlias : System.Windows.Window
    {
        public ObservableCollection<ParameterAlias> Aliases { get; set; } = new ObservableCollection<ParameterAlias>();

        public CreateBulkParameterAlias(List<Element> elements, ref Document doc, ObservableCollection<ParameterAlias> parameterAliases)
        {
            InitializeComponent();
            List<string> names = new List<string>();
            foreach (Element e in elements)
            {
                foreach (Parameter p in e.Parameters)
                {
                    names.Add(p.Definition.Name);
                }
            }
            foreach (string name in names.Distinct().OrderBy(n => n))
            {
                ParameterAlias existing = parameterAliases.FirstOrDefault(a => a.Parameter == name);
                if (existing != null)
                    Aliases.Add(new ParameterAlias() { Id = existing.Id, Component = existing.Component, Parameter = existing.Parameter, Alias = existing.Alias });
                else
                    Aliases.Add(new ParameterAlias() { Parameter = name });
            }
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            dgRows.CommitEdit(DataGridEditingUnit.Row, true);
            DialogResult = true;
        }
    }
}
