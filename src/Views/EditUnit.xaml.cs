using System.Collections.Generic;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits a unit of the units file. OriginalUnit is the unit passed in, ModifiedUnit the
    /// edited copy; the caller saves the copy over the original's entry.
    /// </summary>
    public partial class EditUnit : Window
    {
        public Business.Unit ModifiedUnit { get; set; }
        public Business.Unit OriginalUnit { get; set; }
        public List<string> Formats { get; set; } = new List<string>() { "imperial", "metric" };

        public EditUnit(Business.Unit unit)
        {
            InitializeComponent();
            OriginalUnit = unit;
            ModifiedUnit = new Business.Unit()
            {
                Format = unit.Format,
                Name = unit.Name
            };
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
