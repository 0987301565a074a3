/*
 * Names four export requests: refreshing everything, previewing or generating a quantity report,
 * and sending that report to the pipeline.
 */
using QuaveVex.Revit.XRAY.API.ScanningEngine;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.Properties;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Microsoft.Win32;

using QuaveVex.Revit.XRAY.API;

namespace QuaveVex.Revit.XRAY.External_Event_Handlers
{
    public enum ExportRequest
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is none of them.
        /// </summary>
        RefreshAll = 1, PreviewQtyReport, GenerateQtyReport, SendQtyReportToPipeline
    };
}
