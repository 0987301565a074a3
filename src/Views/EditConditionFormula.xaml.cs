using QuaveVex.Revit.XRAY.Business;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits a quantity formula. The edit goes to a copy, ModifiedConditionFormula, which the
    /// caller stores when the dialog returns true.
    /// </summary>
    public partial class EditConditionFormula : Window
    {
        public Formula ModifiedConditionFormula { get; set; }

        public EditConditionFormula(Formula formula)
        {
            InitializeComponent();
            ModifiedConditionFormula = new Formula()
            {
                Id = formula.Id,
                Value = formula.Value
            };
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
