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
    /// Lists one row per type name of the given elements, with the Pipeline values to give it.
    /// A type that already has an alias in the list starts from a copy of it (same Id), so the
    /// caller saves it; the others are new (Id -1) and get created.
    /// </summary>
    public partial class CreateBulkPipelineAlias : System.Windows.Window
    {
        public ObservableCollection<PipelineParameterAlias> Aliases { get; set; } = new ObservableCollection<PipelineParameterAlias>();

        public CreateBulkPipelineAlias(List<Element> elements, ObservableCollection<PipelineParameterAlias> pipelineAliases)
        {
            InitializeComponent();
            foreach (Element e in elements.OrderBy(el => el.Name))
            {
                PipelineParameterAlias existing = pipelineAliases.FirstOrDefault(a => a.Type == e.Name);
                if (existing != null)
                    Aliases.Add(new PipelineParameterAlias() { Id = existing.Id, Component = existing.Component, Type = existing.Type, Alias = existing.Alias, DescriptionAlias = existing.DescriptionAlias });
                else
                    Aliases.Add(new PipelineParameterAlias() { Type = e.Name });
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
