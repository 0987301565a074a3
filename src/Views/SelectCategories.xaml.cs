using System.Collections.Generic;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Lets the user check categories. The caller reads IsChecked of each item of Categories
    /// when the dialog returns true.
    /// </summary>
    public partial class SelectCategories : Window
    {
        public List<Business.Component> Categories { get; set; }

        public SelectCategories(List<Business.Component> categories, string title)
        {
            InitializeComponent();
            Categories = categories;
            Title = title;
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
