using QuaveVex.Revit.XRAY.Business;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits one range. The edits go to a copy, ModifiedRange; SaveAddNew tells the caller to open
    /// the dialog again for a further range.
    /// </summary>
    public partial class EditRange : Window
    {
        public Range ModifiedRange { get; set; }
        public bool SaveAddNew { get; set; } = false;
        public bool IsActive { get; set; }
        public bool IsStartInclusive { get; set; }
        public bool IsEndInclusive { get; set; }

        public EditRange(Range range)
        {
            InitializeComponent();
            ModifiedRange = new Range(range);
            IsActive = ModifiedRange.Active == 1;
            IsStartInclusive = ModifiedRange.StartInclude == 1;
            IsEndInclusive = ModifiedRange.EndInclude == 1;
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            ModifiedRange.Active = IsActive ? 1 : 0;
            ModifiedRange.StartInclude = IsStartInclusive ? 1 : 0;
            ModifiedRange.EndInclude = IsEndInclusive ? 1 : 0;
            DialogResult = true;
        }

        private void SaveAddNew_Click(object sender, RoutedEventArgs e)
        {
            SaveAddNew = true;
            OK_Click(sender, e);
        }
    }
}
