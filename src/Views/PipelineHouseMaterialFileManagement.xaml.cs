/*
 * Shows the BIM import files that Pipeline holds for the house linked to the project, and lets the
 * user select or isolate the Revit elements of a chosen product. The constructor reads the link
 * from extensible storage on the project information element. It loads the files only when the
 * link is a house and the Pipeline logon reports success; otherwise it warns and leaves the list
 * empty. Select, Isolate and Reset Isolate all go through Raise, which flags WaitingForRevit and
 * hands this window and a request to the shared handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Pipeline.Shared.DataTypes.Entities;
using QuaveVex.Revit.XRAY.External_Event_Handlers;
using QuaveVex.Revit.XRAY.Views.Helpers;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Interaction logic for PipelineHouseMaterialFileManagement.xaml: the imports Pipeline holds
    /// for the project's linked house, and the elements of their products.
    /// </summary>
    public partial class PipelineHouseMaterialFileManagement : Window
    {
        /// <summary>
        /// Select, Isolate and Reset Isolate set vPipelineHouseMaterialFileManagement and request
        /// on this handler, then raise m_ExEvent.
        /// </summary>
        public PipelineHouseMatFileHandler m_Handler;
        /// <summary>
        /// Raising it queues the handler for Revit to run in its API context; Raise returns at
        /// once.
        /// </summary>
        public ExternalEvent m_ExEvent;

        /// <summary>
        /// Registered without metadata, so WaitingForRevit starts false and the rest start null.
        /// </summary>
        public static readonly DependencyProperty WaitingForRevitProperty = DependencyProperty.Register("WaitingForRevit", typeof(bool), typeof(PipelineHouseMaterialFileManagement));
        public static readonly DependencyProperty BIMImportFilesProperty = DependencyProperty.Register("BIMImportFiles", typeof(ObservableCollection<BIMImportFile>), typeof(PipelineHouseMaterialFileManagement));
        public static readonly DependencyProperty SelBIMImportFileProperty = DependencyProperty.Register("SelBIMImportFile", typeof(BIMImportFile), typeof(PipelineHouseMaterialFileManagement));
        public static readonly DependencyProperty SelDisplayProductProperty = DependencyProperty.Register("SelDisplayProduct", typeof(BIMImportProduct), typeof(PipelineHouseMaterialFileManagement));
        public static readonly DependencyProperty ElementCountMessageProperty = DependencyProperty.Register("ElementCountMessage", typeof(string), typeof(PipelineHouseMaterialFileManagement));

        #region Properties

        /// <summary>
        /// Every CanExecute here returns false while this is true.
        /// </summary>
        public bool WaitingForRevit
        {
            get { return (bool)GetValue(WaitingForRevitProperty); }
            set { SetValue(WaitingForRevitProperty, value); }
        }
        public ObservableCollection<BIMImportFile> BIMImportFiles
        {
            get { return (ObservableCollection<BIMImportFile>)GetValue(BIMImportFilesProperty); }
            set { SetValue(BIMImportFilesProperty, value); }
        }
        public BIMImportFile SelBIMImportFile
        {
            get { return (BIMImportFile)GetValue(SelBIMImportFileProperty); }
            set { SetValue(SelBIMImportFileProperty, value); }
        }
        public BIMImportProduct SelDisplayProduct
        {
            get { return (BIMImportProduct)GetValue(SelDisplayProductProperty); }
            set { SetValue(SelDisplayProductProperty, value); }
        }
        public string ElementCountMessage
        {
            get { return (string)GetValue(ElementCountMessageProperty); }
            set { SetValue(ElementCountMessageProperty, value); }
        }

        /// <summary>
        /// These are plain properties without change notification, filled before DataContext is
        /// set; they stay null when the link can't be read.
        /// </summary>
        public string HouseName { get; set; }
        public string HouseCode { get; set; }

        #endregion

        public PipelineHouseMaterialFileManagement(PipelineHouseMatFileHandler handler, ExternalEvent exEvent, Document doc)
        {
            InitializeComponent();

            m_Handler = handler;
            m_ExEvent = exEvent;
            // Starts empty so the list has a source when no house is linked or the logon fails.
            BIMImportFiles = new ObservableCollection<BIMImportFile>();

            // These defaults stay when the link can't be read; an empty assetType takes the
            // no-house branch below.
            string assetType = "";
            int houseId = 0;
            Element eProjInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList()[0];
            try
            {
                // Unlike Export, the catch sets no fallback values, so any field read before an
                // exception keeps its value and the rest keep their defaults.
                Entity eIPPA = eProjInfo.GetEntity(MySchemas.PipelineAssetSchema());
                assetType = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                houseId = eIPPA.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                HouseName = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                HouseCode = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
            }
            catch (Exception) { }

            // BIMImportFiles is a dependency property, so replacing it after this line still
            // updates the bound list.
            DataContext = this;

            // Matches only the exact string "House", so a linked job and a missing link both get
            // this warning.
            if (assetType != "House")
            {
                MessageBox.Show("No Pipeline house is linked to this project. Link one in the Settings window.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (PipelineAPI.Pipeline.AuthenticatePipeline() != "successful")
            {
                MessageBox.Show("Unable to connect to Pipeline. Check the Pipeline settings.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Replaces the empty collection with the house's files, passing the id as text.
                BIMImportFiles = PipelineAPI.Pipeline.GetBIMImportFiles(houseId.ToString());
            }
        }

        /// <summary>
        /// Re-evaluates the buttons once the handler is done.
        /// </summary>
        public void EvalCommands()
        {
            // Needed because RelayCommand only listens to CommandManager.RequerySuggested, and a
            // change of WaitingForRevit does not raise it.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Writes the handler's window and request fields before raising, so the handler finds them
        /// when Revit calls it.
        /// </summary>
        private void Raise(PipelineHouseMatFileRequest request)
        {
            WaitingForRevit = true;
            m_Handler.vPipelineHouseMaterialFileManagement = this;
            m_Handler.request = request;
            m_ExEvent.Raise();
        }

        #region Command Framework

        public ICommand SelectElementsCommand => new RelayCommand(SelectElementsCommand_Execute, SelectElementsCommand_CanExecute);

        private bool SelectElementsCommand_CanExecute(object obj)
        {
            // Select and Isolate both use this check: each needs a chosen SelDisplayProduct and no
            // pending request.
            return !WaitingForRevit && SelDisplayProduct != null;
        }

        private void SelectElementsCommand_Execute(object obj)
        {
            Raise(PipelineHouseMatFileRequest.SelectElements);
        }

        public ICommand IsolateElementsCommand => new RelayCommand(IsolateElementsCommand_Execute, SelectElementsCommand_CanExecute);

        private void IsolateElementsCommand_Execute(object obj)
        {
            Raise(PipelineHouseMatFileRequest.IsolateElements);
        }

        public ICommand ResetIsolateCommand => new RelayCommand(ResetIsolateCommand_Execute, ResetIsolateCommand_CanExecute);

        private bool ResetIsolateCommand_CanExecute(object obj)
        {
            // Reset Isolate needs no product, only that no request is pending.
            return !WaitingForRevit;
        }

        private void ResetIsolateCommand_Execute(object obj)
        {
            Raise(PipelineHouseMatFileRequest.ResetIsolate);
        }

        #endregion
    }
}
