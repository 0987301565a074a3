using QuaveVex.Revit.XRAY.Business;
using System.Collections.Generic;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Lets the user check range groups. The caller reads IsChecked of each item of RangeGroups
    /// (the same objects it passed in) when the dialog returns true.
    /// </summary>
    public partial class SelectRangeGroups : Window
    {
        public List<RangeGroup> RangeGroups { get; set; }

        public SelectRangeGroups(List<RangeGroup> rangeGroups)
        {
            InitializeComponent();
            RangeGroups = rangeGroups;
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
