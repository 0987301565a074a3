/*
 * Drives the quantity report workflow from a WPF window whose buttons hand their work to Revit
 * through an external event. The constructor builds the WinForms report viewer and reads the
 * project's Pipeline link from extensible storage on the project information element. It logs on
 * to Pipeline only when a link exists, and it queues a refresh at once. Every command goes through
 * Raise, which flags WaitingForRevit and passes the window and a request to the shared handler.
 * All CanExecute checks need WaitingForRevit to be false; Generate and Send also need a Preview
 * scan, and Send also needs a linked asset.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Microsoft.Reporting.WinForms;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.ScanningEngine;
using QuaveVex.Revit.XRAY.External_Event_Handlers;
using QuaveVex.Revit.XRAY.Views.Helpers;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Interaction logic for Export.xaml
    /// </summary>
    public partial class Export : Window
    {
        /// <summary>
        /// Every button sets vExport and request on this handler, then raises m_ExEvent. The
        /// handler clears WaitingForRevit and calls EvalCommands when it is done.
        /// </summary>
        public ExportHandler m_Handler;
        /// <summary>
        /// Raising it makes Revit call the handler later from its own API context, so Raise returns
        /// before any work is done.
        /// </summary>
        public ExternalEvent m_ExEvent;

        /// <summary>
        /// These are registered without metadata, so the flags start false and the collections
        /// start null until the constructor fills them. Because they are dependency properties,
        /// changes the handler makes reach the bindings.
        /// </summary>
        public static readonly DependencyProperty WaitingForRevitProperty = DependencyProperty.Register("WaitingForRevit", typeof(bool), typeof(Export));
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(ObservableCollection<Component>), typeof(Export));
        public static readonly DependencyProperty ConditionGroupsProperty = DependencyProperty.Register("ConditionGroups", typeof(ObservableCollection<ConditionGroup>), typeof(Export));
        public static readonly DependencyProperty IsHouseRDOCheckedProperty = DependencyProperty.Register("IsHouseRDOChecked", typeof(bool), typeof(Export));
        public static readonly DependencyProperty IsJobRDOCheckedProperty = DependencyProperty.Register("IsJobRDOChecked", typeof(bool), typeof(Export));
        public static readonly DependencyProperty IsJobLSCheckedProperty = DependencyProperty.Register("IsJobLSChecked", typeof(bool), typeof(Export));
        public static readonly DependencyProperty IsBaseRDOCheckedProperty = DependencyProperty.Register("IsBaseRDOChecked", typeof(bool), typeof(Export));
        public static readonly DependencyProperty IsBaseLSCheckedProperty = DependencyProperty.Register("IsBaseLSChecked", typeof(bool), typeof(Export));
        public static readonly DependencyProperty ExportByCategoryProperty = DependencyProperty.Register("ExportByCategory", typeof(bool), typeof(Export));
        public static readonly DependencyProperty ExportLinkedModelsProperty = DependencyProperty.Register("ExportLinkedModels", typeof(bool), typeof(Export));
        public static readonly DependencyProperty ExportBySelectedObjectsProperty = DependencyProperty.Register("ExportBySelectedObjects", typeof(bool), typeof(Export));
        public static readonly DependencyProperty ExportByViewProperty = DependencyProperty.Register("ExportByView", typeof(bool), typeof(Export));

        /// <summary>
        /// Data source of the report preview; the handler points it at the scanned products.
        /// </summary>
        public BindingSource bs;
        /// <summary>
        /// Hosted in the window through ReportHost.Child in the constructor.
        /// </summary>
        public ReportViewer rv;

        #region Properties

        /// <summary>
        /// True from Raise until the handler finishes; every CanExecute in this window returns
        /// false while it is set.
        /// </summary>
        public bool WaitingForRevit
        {
            get { return (bool)GetValue(WaitingForRevitProperty); }
            set { SetValue(WaitingForRevitProperty, value); }
        }
        public ObservableCollection<Component> Categories
        {
            get { return (ObservableCollection<Component>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }
        public ObservableCollection<ConditionGroup> ConditionGroups
        {
            get { return (ObservableCollection<ConditionGroup>)GetValue(ConditionGroupsProperty); }
            set { SetValue(ConditionGroupsProperty, value); }
        }
        public bool IsHouseRDOChecked
        {
            get { return (bool)GetValue(IsHouseRDOCheckedProperty); }
            set { SetValue(IsHouseRDOCheckedProperty, value); }
        }
        public bool IsJobRDOChecked
        {
            get { return (bool)GetValue(IsJobRDOCheckedProperty); }
            set { SetValue(IsJobRDOCheckedProperty, value); }
        }
        public bool IsJobLSChecked
        {
            get { return (bool)GetValue(IsJobLSCheckedProperty); }
            set { SetValue(IsJobLSCheckedProperty, value); }
        }
        public bool IsBaseRDOChecked
        {
            get { return (bool)GetValue(IsBaseRDOCheckedProperty); }
            set { SetValue(IsBaseRDOCheckedProperty, value); }
        }
        public bool IsBaseLSChecked
        {
            get { return (bool)GetValue(IsBaseLSCheckedProperty); }
            set { SetValue(IsBaseLSCheckedProperty, value); }
        }
        public bool ExportByCategory
        {
            get { return (bool)GetValue(ExportByCategoryProperty); }
            set { SetValue(ExportByCategoryProperty, value); }
        }
        public bool ExportLinkedModels
        {
            get { return (bool)GetValue(ExportLinkedModelsProperty); }
            set { SetValue(ExportLinkedModelsProperty, value); }
        }
        public bool ExportBySelectedObjects
        {
            get { return (bool)GetValue(ExportBySelectedObjectsProperty); }
            set { SetValue(ExportBySelectedObjectsProperty, value); }
        }
        public bool ExportByView
        {
            get { return (bool)GetValue(ExportByViewProperty); }
            set { SetValue(ExportByViewProperty, value); }
        }

        /// <summary>
        /// The scan of the last Preview; Generate and Send to Pipeline use it.
        /// </summary>
        public ElementCollector ElemCollector { get; set; }

        /// <summary>
        /// The Pipeline house or job linked to the project (Settings window), empty when none is.
        /// </summary>
        public string AssetType { get; set; }
        /// <summary>
        /// These are plain properties without change notification, so bindings read them once; they
        /// are filled before DataContext is set.
        /// </summary>
        public string AssetName { get; set; }
        public string AssetCode { get; set; }
        public int AssetId { get; set; }

        #endregion

        public Export(ExportHandler handler, ExternalEvent exEvent, Document doc)
        {
            InitializeComponent();

            m_Handler = handler;
            m_ExEvent = exEvent;

            bs = new BindingSource();
            // The viewer is a WinForms control, so it goes into ReportHost as its Child rather
            // than straight into the WPF tree.
            rv = new ReportViewer();
            ReportHost.Child = rv;

            Categories = new ObservableCollection<Component>();
            ConditionGroups = new ObservableCollection<ConditionGroup>();
            // House and by-category start selected; the other option flags keep their registered
            // default of false.
            IsHouseRDOChecked = true;
            ExportByCategory = true;

            // Takes the first project information element; this lookup is outside the try, so only
            // the storage reads below fall back.
            Element eProjInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList()[0];
            try
            {
                // A failure on any of the four reads lands in the catch, which overwrites all
                // four, so a half-read link is never kept.
                Entity eIPPA = eProjInfo.GetEntity(MySchemas.PipelineAssetSchema());
                AssetType = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                AssetId = eIPPA.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                AssetName = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                AssetCode = eIPPA.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
            }
            catch (Exception)
            {
                // An empty AssetType marks that no asset is linked: it skips the Pipeline logon
                // below and keeps Send to Pipeline disabled.
                AssetType = ""; AssetId = 0; AssetName = "Not Set"; AssetCode = "";
            }

            // The upload reads the Pipeline address set by the logon.
            if (AssetType != "")
            {
                // The returned status is not checked here.
                PipelineAPI.Pipeline.AuthenticatePipeline();
            }

            // Set after the plain Asset properties are filled, because those raise no change
            // notice.
            DataContext = this;

            // This goes through Raise, so the window opens with WaitingForRevit true and every
            // button disabled until the handler finishes the first refresh.
            RefreshCommand_Execute(null);
        }

        /// <summary>
        /// Re-evaluates the buttons once the handler is done.
        /// </summary>
        public void EvalCommands()
        {
            // RelayCommand only hears CommandManager.RequerySuggested, and a change of
            // WaitingForRevit or ElemCollector does not raise it. Without this call the buttons
            // could stay disabled until the next user input.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The handler's window and request fields are written before the event is raised, so the
        /// handler finds them when Revit calls it; a second Raise before then overwrites the
        /// request.
        /// </summary>
        private void Raise(ExportRequest request)
        {
            WaitingForRevit = true;
            m_Handler.vExport = this;
            m_Handler.request = request;
            m_ExEvent.Raise();
        }

        #region Command Framework

        /// <summary>
        /// Each read builds a new RelayCommand; it holds only the two delegates, so all instances
        /// behave alike.
        /// </summary>
        public ICommand RefreshCommand => new RelayCommand(RefreshCommand_Execute, RefreshCommand_CanExecute);

        private bool RefreshCommand_CanExecute(object obj)
        {
            return !WaitingForRevit;
        }

        private void RefreshCommand_Execute(object obj)
        {
            Raise(ExportRequest.RefreshAll);
        }

        /// <summary>
        /// Preview reuses Refresh's predicate: it needs only that no request is pending, not an
        /// earlier scan.
        /// </summary>
        public ICommand PreviewCommand => new RelayCommand(PreviewCommand_Execute, RefreshCommand_CanExecute);

        private void PreviewCommand_Execute(object obj)
        {
            Raise(ExportRequest.PreviewQtyReport);
        }

        public ICommand GenerateCommand => new RelayCommand(GenerateCommand_Execute, GenerateCommand_CanExecute);

        /// <summary>
        /// Generate and Send use the scan of the last Preview, so they wait for one.
        /// </summary>
        private bool GenerateCommand_CanExecute(object obj)
        {
            // For example, with WaitingForRevit false and ElemCollector still null, this returns
            // false.
            return !WaitingForRevit && ElemCollector != null;
        }

        private void GenerateCommand_Execute(object obj)
        {
            Raise(ExportRequest.GenerateQtyReport);
        }

        public ICommand SendToPipelineCommand => new RelayCommand(SendToPipelineCommand_Execute, SendToPipelineCommand_CanExecute);

        private bool SendToPipelineCommand_CanExecute(object obj)
        {
            // With AssetType "" from the catch fallback, this stays false even after a Preview has
            // set ElemCollector.
            return GenerateCommand_CanExecute(obj) && AssetType != "";
        }

        private void SendToPipelineCommand_Execute(object obj)
        {
            Raise(ExportRequest.SendQtyReportToPipeline);
        }

        #endregion
    }
}
