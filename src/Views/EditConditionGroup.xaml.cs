using QuaveVex.Revit.XRAY.Business;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits the name of a condition group. The edit goes to a copy, ModifiedConditionGroup,
    /// which the caller saves when the dialog returns true.
    /// </summary>
    public partial class EditConditionGroup : Window
    {
        public ConditionGroup ModifiedConditionGroup { get; set; }

        public EditConditionGroup(ConditionGroup conditionGroup)
        {
            InitializeComponent();
            ModifiedConditionGroup = new ConditionGroup()
            {
                Id = conditionGroup.Id,
                Name = conditionGroup.Name
            };
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
