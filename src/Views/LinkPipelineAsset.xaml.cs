using Autodesk.Revit.DB;
using Pipeline.Shared.DataTypes.Entities;
using System.Collections.ObjectModel;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Picks the Pipeline house or job the project is linked to. PipelineAssetType is "House" or
    /// "Job"; the caller reads SelPipelineHouse or SelPipelineJob to match. The lists come from the
    /// Pipeline site the settings window has logged on to.
    /// </summary>
    public partial class LinkPipelineAsset : System.Windows.Window
    {
        public string PipelineAssetType { get; set; } = "House";
        public ObservableCollection<House> PipelineHouses { get; set; }
        public ObservableCollection<Job> PipelineJobs { get; set; }
        public House SelPipelineHouse { get; set; }
        public Job SelPipelineJob { get; set; }

        public LinkPipelineAsset(Document doc)
        {
            InitializeComponent();
            Title = Title + " - " + doc.Title;
            PipelineHouses = PipelineAPI.Pipeline.GetAllHousesFromPipeline();
            DataContext = this;
        }

        private void AssetType_Checked(object sender, RoutedEventArgs e)
        {
            // Called while InitializeComponent checks the House button, before the lists exist.
            if (lbJobs == null) return;

            if (rbHouse.IsChecked == true)
            {
                PipelineAssetType = "House";
                lbHouses.Visibility = System.Windows.Visibility.Visible;
                lbJobs.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                PipelineAssetType = "Job";
                PipelineJobs = cbActiveJobs.IsChecked == true ? PipelineAPI.Pipeline.GetAllActiveJobsFromPipeline() : PipelineAPI.Pipeline.GetAllJobsFromPipeline();
                lbJobs.ItemsSource = PipelineJobs;
                lbHouses.Visibility = System.Windows.Visibility.Collapsed;
                lbJobs.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if ((PipelineAssetType == "House" && SelPipelineHouse == null) || (PipelineAssetType == "Job" && SelPipelineJob == null))
            {
                MessageBox.Show("Please select a " + PipelineAssetType.ToLower() + ".", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            DialogResult = true;
        }
    }
}
