/*
 * Names three requests for the pipeline house material file: selecting elements, isolating them,
 * and resetting the isolation.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.ScanningEngine;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.Helpers;
using System.Windows.Forms;


namespace QuaveVex.Revit.XRAY.External_Event_Handlers
{
    public enum PipelineHouseMatFileRequest
    {
        /// <summary>
        /// Values run from 1 to 3, so 0 matches no request.
        /// </summary>
        SelectElements = 1, IsolateElements, ResetIsolate
    };
}
