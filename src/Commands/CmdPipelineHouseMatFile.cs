/*
 * Creates a PipelineHouseMatFileHandler and its ExternalEvent and gives both, with the active
 * document, to the material file view. It then shows the view without blocking and returns
 * Succeeded, so the command ends while the view stays open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Interop;
using QuaveVex.Revit.XRAY.External_Event_Handlers;

namespace QuaveVex.Revit.XRAY
{
    /// <summary>
    /// Ribbon command: opens the Pipeline house material file view, modeless, with its handler
    /// and ExternalEvent.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdPipelineHouseMatFile : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            PipelineHouseMatFileHandler handler = new PipelineHouseMatFileHandler();
            // The view raises this event to get work done on Revit's API thread, because a
            // modeless window can't call the API itself.
            ExternalEvent exEvent = ExternalEvent.Create(handler);

            Views.PipelineHouseMaterialFileManagement view = new Views.PipelineHouseMaterialFileManagement(handler, exEvent, uiapp.ActiveUIDocument.Document);
            // With Revit's main window as owner, the view stays above Revit and closes or
            // minimizes with it.
            new WindowInteropHelper(view).Owner = uiapp.MainWindowHandle;
            view.Show();
            return Result.Succeeded;
        }
    }
}
