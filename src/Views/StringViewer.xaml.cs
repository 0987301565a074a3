using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Shows a read-only text, such as the parameters of an object.
    /// </summary>
    public partial class StringViewer : Window
    {
        public StringViewer(string title, string text, WindowStartupLocation startupLocation)
        {
            InitializeComponent();
            Title = title;
            tbText.Text = text;
            WindowStartupLocation = startupLocation;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
