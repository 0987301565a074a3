using QuaveVex.Revit.XRAY.Business;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Lists the materials of the elements picked in CreateBulkConditions. The caller makes
    /// conditions from the rows whose IsMaterialChecked is set when the dialog returns true.
    /// </summary>
    public partial class BulkConditionMaterials : Window
    {
        public IEnumerable<ElementModel> Elems { get; set; }

        public BulkConditionMaterials(List<ElementModel> elements)
        {
            InitializeComponent();
            Elems = elements.OrderBy(em => em.Elem.Name).ToList();
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
