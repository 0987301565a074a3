using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Picks the texts the settings window replaces in the key measure and the description of the
    /// selected ranges. A blank find text leaves that field alone.
    /// </summary>
    public partial class FindReplaceRange : Window
    {
        public string FindKMValue { get; set; } = "";
        public string ReplaceKMValue { get; set; } = "";
        public string FindDescValue { get; set; } = "";
        public string ReplaceDescValue { get; set; } = "";

        public FindReplaceRange()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
