using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace QuaveVex.Revit.XRAY
{
    /// <summary>
    /// Opens the X-RAY Settings window on the active document, as a modal dialog.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Views.Settings settings = new Views.Settings(commandData.Application.ActiveUIDocument);
            settings.ShowDialog();
            return Result.Succeeded;
        }
    }
}
