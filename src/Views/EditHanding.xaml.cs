using QuaveVex.Revit.XRAY.Business;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits a door handing alias (its name and the L and R values). The edits go to a copy,
    /// ModifiedHanding, which the caller saves when the dialog returns true.
    /// </summary>
    public partial class EditHanding : Window
    {
        public SwingAlias ModifiedHanding { get; set; }

        public EditHanding(SwingAlias handing)
        {
            InitializeComponent();
            ModifiedHanding = new SwingAlias()
            {
                Id = handing.Id,
                Name = handing.Name,
                L = handing.L,
                R = handing.R,
                Category = handing.Category
            };
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
