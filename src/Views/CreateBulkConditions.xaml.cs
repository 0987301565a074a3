using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.Business;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Lists one element per type of the model. The caller makes conditions from the rows whose
    /// Type or Material is checked when the dialog returns true.
    /// </summary>
    public partial class CreateBulkConditions : Window
    {
        public IEnumerable<ElementModel> Elems { get; set; }

        public CreateBulkConditions(List<Element> elements)
        {
            InitializeComponent();
            Elems = elements.OrderBy(e => e.Category.Name).ThenBy(e => e.Name)
                            .Select(e => new ElementModel { Elem = e })
                            .ToList();
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
