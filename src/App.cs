using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using QuaveVex.Revit.XRAY.External_Event_Handlers;
using System;
using System.Data;
using System.Reflection;

namespace QuaveVex.Revit.XRAY
{
    /// <summary>
    /// The add-in's entry point: Revit loads it through XRAY.addin and calls OnStartup.
    /// </summary>
    public class App : IExternalApplication
    {
        /// <summary>
        /// Holds the tables the scanning engine loads; the public API uses it before Revit has
        /// called OnStartup on this instance.
        /// </summary>
        public static App thisApp = new App();
        /// <summary>
        /// Kept as object so that loading App does not load the pane's WPF type (the public API
        /// runs App without a user interface).
        /// </summary>
        static object _dpConditionBrowser;
        public static Views.ConditionBrowser dpConditionBrowser { get => (Views.ConditionBrowser)_dpConditionBrowser; set => _dpConditionBrowser = value; }
        public static readonly DockablePaneId ConditionBrowserPaneId = new DockablePaneId(new Guid("6C4E5B0A-3F1D-4E43-9A57-2D8B1C7E9F30"));

        public DataTable dtComponents;
        public DataTable dtActiveConditions;
        public DataTable dtScanningOptions;
        public DataTable dtLevelAlias;

        public Result OnStartup(UIControlledApplication application)
        {
            thisApp = this;
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            RibbonPanel panel = application.CreateRibbonPanel("X-RAY");
            panel.AddItem(new PushButtonData("XRAYConditionBrowser", "Condition Browser", assemblyPath, typeof(CmdConditionBrowser).FullName));
            panel.AddItem(new PushButtonData("XRAYExport", "Export", assemblyPath, typeof(CmdExport).FullName));
            panel.AddItem(new PushButtonData("XRAYPipelineHouseMatFile", "Pipeline House Material File", assemblyPath, typeof(CmdPipelineHouseMatFile).FullName));
            panel.AddItem(new PushButtonData("XRAYSettings", "Settings", assemblyPath, typeof(CmdSettings).FullName));
            RegisterConditionBrowser(application);
            return Result.Succeeded;
        }

        private static void RegisterConditionBrowser(UIControlledApplication application)
        {
            dpConditionBrowser = new Views.ConditionBrowser();
            dpConditionBrowser.m_Handler = new ConditionBrowserHandler();
            dpConditionBrowser.m_ExEvent = ExternalEvent.Create(dpConditionBrowser.m_Handler);
            application.RegisterDockablePane(ConditionBrowserPaneId, "X-RAY Condition Browser", dpConditionBrowser);
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Shows the Condition Browser pane that OnStartup registered.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdConditionBrowser : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            commandData.Application.GetDockablePane(App.ConditionBrowserPaneId).Show();
            return Result.Succeeded;
        }
    }
}
