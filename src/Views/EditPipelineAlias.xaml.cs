using QuaveVex.Revit.XRAY.Business;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits a Pipeline alias of a type: its alias and description alias. The edits go to a copy, ModifiedPipelineAlias; a Type that another entry of the list
    /// already has is refused. SaveAndNew tells the caller to open the dialog again for a further
    /// entry.
    /// </summary>
    public partial class EditPipelineAlias : Window
    {
        public PipelineParameterAlias ModifiedPipelineAlias { get; set; }
        public bool SaveAndNew { get; set; } = false;
        private ObservableCollection<PipelineParameterAlias> list;

        public EditPipelineAlias(PipelineParameterAlias item, ObservableCollection<PipelineParameterAlias> list)
        {
            InitializeComponent();
            ModifiedPipelineAlias = new PipelineParameterAlias()
            {
                Id = item.Id,
                Component = item.Component,
                Type = item.Type,
                Alias = item.Alias,
                DescriptionAlias = item.DescriptionAlias
            };
            this.list = list;
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // A new alias takes the selected category after the dialog; the list then holds that category's aliases.
            if (list.Any(x => x.Id != ModifiedPipelineAlias.Id && x.Type == ModifiedPipelineAlias.Type && (ModifiedPipelineAlias.Component <= 0 || x.Component == ModifiedPipelineAlias.Component)))
            {
                MessageBox.Show("Pipeline value for '" + ModifiedPipelineAlias.Type + "' already exists.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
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
