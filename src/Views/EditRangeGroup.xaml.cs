using QuaveVex.Revit.XRAY.Business;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits the name and target parameter of a range group. The edits go to a copy,
    /// ModifiedRangeGroup, which the caller stores when the dialog returns true.
    /// </summary>
    public partial class EditRangeGroup : Window
    {
        public RangeGroup ModifiedRangeGroup { get; set; }

        public EditRangeGroup(RangeGroup rangeGroup)
        {
            InitializeComponent();
            ModifiedRangeGroup = new RangeGroup()
            {
                Id = rangeGroup.Id,
                Name = rangeGroup.Name,
                TargetParam = rangeGroup.TargetParam,
                Ranges = rangeGroup.Ranges
            };
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
