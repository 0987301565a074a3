/*
 * Builds an ExportHandler and the ExternalEvent that runs it, then passes both with the active
 * document to the Export window. It shows the window without blocking and returns Succeeded
 * straight away, while the export itself runs later.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Interop;
using QuaveVex.Revit.XRAY.External_Event_Handlers;

namespace QuaveVex.Revit.XRAY
{
    /// <summary>
    /// Ribbon command: opens the Export window, modeless, with its handler and ExternalEvent.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdExport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            ExportHandler handler = new ExportHandler();
            // A modeless window can't call the Revit API directly, so the window raises this event
            // to have the handler run on Revit's API thread.
            ExternalEvent exEvent = ExternalEvent.Create(handler);

            Views.Export vExport = new Views.Export(handler, exEvent, uiapp.ActiveUIDocument.Document);
            // With Revit's main window as owner, the window stays above Revit and minimizes with
            // it; the owner must be set before Show.
            new WindowInteropHelper(vExport).Owner = uiapp.MainWindowHandle;
            vExport.Show();
            return Result.Succeeded;
        }
    }
}
